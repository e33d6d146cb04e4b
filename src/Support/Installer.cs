using System;
using System.Text;
using System.Windows.Forms;
using System.Security.Principal;
using COMAdmin;
using System.EnterpriseServices;

namespace Support
{
    public class Installer
    {

        public static string StripGUID(string PVGUID)
        {
            return PVGUID.Replace("-", "").Replace("}", "").Replace("{", "");
        }

        public static long VersionToLong(string PVVersion)
        {
            // Requires
            // None
            // Ensures
            // VecVer = a quadword that corresponds to the version number of a file
            // Method
            // Parses a notation of the form nn.nn.nn into a version number
            // The following strings are acceptable patterns
            // nn.nn.nn
            // nn.nn
            // nn
            // Where nn is a decimal number
            //====================================================
            XIN.Log.Output("PVVersion=" + PVVersion);
            //====================================================
            // Convert dotted notation into version number
            //====================================================
            string[] tVec          = PVVersion.Split('.');
            long     tVecVer = 0;
            // Split always yields at least one element. An empty or non-numeric part makes
            // Convert.ToInt64 throw FormatException, and parts after the third are ignored.
            if (tVec.Length > 0)
            {
                // 65536 * 16 * 16 is 2^24, so the first part starts at bit 24. For example,
                // "2.1.5" gives 2*16777216 + 1*65536 + 5 = 33619973.
                tVecVer    += (Convert.ToInt64(tVec[0])) * 65536 * 16 * 16;
            }
            XIN.Log.Output("tVecVer=" + tVecVer);
            if (tVec.Length > 1)
            {
                // The second part sits at 2^16, so values above 255 carry into the first part's
                // bits. A third part above 65535 likewise carries into the second part's bits.
                tVecVer    += (Convert.ToInt64(tVec[1])) * 65536;
            }
            XIN.Log.Output("tVecVer=" + tVecVer);
            if (tVec.Length > 2)
            {
                tVecVer    += Convert.ToInt64(tVec[2]);
            }
            XIN.Log.Output("tVecVer=" + tVecVer);
            return tVecVer;
        }

        public static string GUIDtoGUID(string pvGUID)
        {
            // The first three groups are written in reversed character order,
            // the remaining characters are swapped pairwise
            // This function is intended to port .Net GUIDs to Microsoft GUIDs
            //=================================================
            StringBuilder tBuf = new StringBuilder("01234567890123456789012345678901");
            // After stripping, at least 32 characters must remain, or the indexing below throws
            // IndexOutOfRangeException. Characters past the 32nd are dropped.
            pvGUID = pvGUID.Replace("-", "").Replace("{", "").Replace("}", "");
            tBuf[0] = pvGUID[7];
            tBuf[1] = pvGUID[6];
            tBuf[2] = pvGUID[5];
            tBuf[3] = pvGUID[4];
            tBuf[4] = pvGUID[3];
            tBuf[5] = pvGUID[2];
            tBuf[6] = pvGUID[1];
            tBuf[7] = pvGUID[0];
            tBuf[8] = pvGUID[11];
            tBuf[9] = pvGUID[10];
            tBuf[10] = pvGUID[9];
            tBuf[11] = pvGUID[8];
            tBuf[12] = pvGUID[15];
            tBuf[13] = pvGUID[14];
            tBuf[14] = pvGUID[13];
            tBuf[15] = pvGUID[12];
            // From here on, each pair of characters is swapped rather than a whole group being
            // reversed.
            tBuf[16] = pvGUID[17];
            tBuf[17] = pvGUID[16];
            tBuf[18] = pvGUID[19];
            tBuf[19] = pvGUID[18];
            tBuf[20] = pvGUID[21];
            tBuf[21] = pvGUID[20];
            tBuf[22] = pvGUID[23];
            tBuf[23] = pvGUID[22];
            tBuf[24] = pvGUID[25];
            tBuf[25] = pvGUID[24];
            tBuf[26] = pvGUID[27];
            tBuf[27] = pvGUID[26];
            tBuf[28] = pvGUID[29];
            tBuf[29] = pvGUID[28];
            tBuf[30] = pvGUID[31];
            tBuf[31] = pvGUID[30];
            return tBuf.ToString();
        }
    }
}
