/*
 * Tests the OAuth 2.0 service against a Python stub provider that xUnit starts once for the class
 * through the fixture. The fixture writes one user to a temp file and starts the stub with the app
 * id and secret. It then saves a config that points every URL template at the stub, and each test
 * reads that config back. The tests cover the whole login, code, user info and role path, an
 * unknown code, and token caching across service instances.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Web;
using Us.Core.Entity;
using Us.Standard.Ext;
using Us.Standard.Ext.uuid;
using Xunit;

namespace KCrp.Tests;

public sealed class OAuthFixture : IDisposable
{
    /// <summary>
    /// Kept so that Dispose can kill the stub once every test in the class has run.
    /// </summary>
    public readonly StandIn Provider;

    public OAuthFixture()
    {
        string users = Path.GetTempFileName();
        // The only user the stub knows; the flow test expects its loginid, username and roleid
        // back.
        File.WriteAllText(users, """[{"loginid":"t001","username":"Wang","roleid":"teacher","useremail":"w@school","userpic":"","usertel":"1"}]""");
        Provider = StandIn.Python("oauth.py", "app1", "s3cret", users);
        // Saved here because each OAuthTests instance reads it back in a field initializer, and
        // that runs only after xUnit has built this fixture to pass in.
        ExtConfigTools.KIOP_Config_WiseIOP_Config_Save(new UUIDConfig_Set
        {
            appid = "app1",
            appsecret = "s3cret",
            url_basic = Provider.Url,
            url_login = "/oauth/authorize?appid={0}&redirect_uri={1}&state={2}",
            url_code = "/oauth/token?appid={0}&appsecret={1}",
            url_accesstoken = "/oauth/userinfo?access_token={0}",
            statecode = "st1",
            otherstr = "http://127.0.0.1/sso/back",
        });
    }

    public void Dispose() => Provider.Dispose();
}

public class OAuthTests : IClassFixture<OAuthFixture>
{
    private readonly UUIDConfig_Set _entity = ExtConfigTools.KIOP_Config_WiseIOP_Config();
    private readonly KIOPOAuth20_Service _service = new KIOPOAuth20_Service();

    public OAuthTests(OAuthFixture f) { }

    [Fact]
    public void Redirect_code_user_and_sign_in_with_the_role_the_provider_gives()
    {
        string login = _service.UsOAuth20_RedirectURL(_entity, _entity.otherstr);
        // Redirects are not followed, because the stub answers the login URL with a redirect to
        // otherstr, where no server listens; the Location header carries the code and state.
        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var back = http.GetAsync(login).Result.Headers.Location;
        var query = HttpUtility.ParseQueryString(back.Query);
        Assert.StartsWith(_entity.otherstr, back.ToString());
        Assert.Equal("st1", query["state"]);

        var r = _service.UsOAuth20_GetUserInfo(_entity, query["code"]);

        Assert.Equal(0, r.result);
        var user = (OAuth20_Basic_UserInfo)r.data;
        Assert.Equal("t001", user.ssouserid);
        Assert.Equal("Wang", user.username);
        string goUrl = "/";
        Assert.Equal(0, _service.UsOAuth20_CheckUserRoleID(_entity, ref user, ref goUrl).result);
        Assert.Equal("teacher", user.roleid);
    }

    [Fact]
    public void A_code_the_provider_never_issued_gives_its_errcode_and_message()
    {
        var r = _service.UsOAuth20_GetUserInfo(_entity, "never-issued");

        Assert.Equal(40029, r.result);
        Assert.Contains("invalid code", r.msg);
    }

    [Fact]
    public void The_app_token_is_asked_for_once_and_then_served_from_the_cache()
    {
        var first = _service.UsOAuth20_AccessToken(_entity);
        // A new service instance, so equal tokens show that the cache is not held per instance.
        var second = new KIOPOAuth20_Service().UsOAuth20_AccessToken(_entity);

        Assert.Equal(0, first.result);
        Assert.False(string.IsNullOrEmpty((string)first.data));
        Assert.Equal(first.data, second.data);
    }
}
