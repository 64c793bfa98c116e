/*
 * Starts the web host: maps POST routes that hand each request body to the screenshot, config and
 * day-file tools, serves the image save folder as static files, loads the room schedule, starts
 * stream clearing, then blocks in app.Run.
 */
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.FileProviders;
using Us.Standard.Ext;
using Us.Standard.UsTools;

UsKLogTools.D(KExtSoftName.KGetSoftName());
var app = WebApplication.CreateBuilder(args).Build();

app.MapPost("/api/kscs/kiop_config", (KRtspServerConfig_Odata_CRP config) => KScsTools.kiop_config(config));
app.MapPost("/api/kscs/screenshot", (KCrpEntity_Response item) => KScsTools.screenshot(item));
app.MapPost("/api/kscs/screenshot_count", (KCrpEntity_Response item) => KScsTools.screenshot_count(item));
app.MapPost("/api/kscs/screenshot_count_file", (KCrpEntity_Response item) => KScsTools.screenshot_count_file(item));
// A plain string parameter binds from the query string or route, not the body, so callers pass day
// as a query value.
app.MapPost("/api/kcrp/deletedayfile", (string day) => KCrpRunTools.KDeleteDayFileApi(day));

string images = UsKMapPath.UsPath(KScsRunTools.getsavepath());
// PhysicalFileProvider throws if its root folder does not exist, so the folder is created first;
// CreateDirectory does nothing when it already exists.
Directory.CreateDirectory(images);
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(images), RequestPath = KScsRunTools.getsavepath() });

// Runs before app.Run, which blocks until shutdown, so nothing placed after it would run while the
// app serves.
KCrpThread.SetRoomInfo(KCrpConfigTools._crp2config);
KVcsClearTools.StartClearStream();
app.Run();
