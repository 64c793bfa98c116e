/*
 * Maps the fixed softkey value to a product display name, a short key, and two flags for which
 * variant is active.
 */
using Us.Core.FrameWork.Resources;
namespace Us.Standard.Ext
{
    public class KExtSoftName
    {
        /// <summary>
        /// Fixed at 2, so the methods return "教室人数采集服务" and "crp", and IsKCRP is true.
        /// </summary>
        static int softkey = 2;

        public static string KGetSoftName()
        {
            // Any softkey other than 1 or 2 keeps the system name from KRF_Tools.
            string softName = KRF_Tools.UsTools_SystemName;
            if (softkey == 1)
            {
                softName = "智慧教学视频中台";
            }
            else if (softkey == 2)
            {
                softName = "教室人数采集服务";
            }


            return softName;
        }

        public static string KGetSoftKey()
        {
            // Keys other than 1 or 2 also return "vcs".
            string softName = "vcs";
            if (softkey == 1)
            {
                softName = "vcs";
            }
            else if (softkey == 2)
            {
                softName = "crp";
            }


            return softName;
        }



        public static bool IsKVCS() {
            if(softkey == 1) 
                return true;

            return false;
        }


        public static bool IsKCRP() {
            if(softkey == 2)                                                                    
                return true;

            return false;
        }
    }
}
