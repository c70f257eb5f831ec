/*
 * Reads four arguments (output folder prefix, SQL Server instance, login user, password) into
 * static Globals, then builds an sqlProvider and runs its version check. Globals.rutaApp is read
 * later as the prefix of the result file path.
 */
using System.Data.SqlClient;

namespace SQLValidate
{
    static class Program
    {
        static void Main(string[] args)
        {
            // With fewer than four arguments nothing runs and no file is written; arguments past
            // the fourth are ignored.
            if (args.Length > 3)
            {
                Globals.rutaApp = args[0];
                Globals.instanciaBDADD = args[1];
                Globals.usuarioBDADD = args[2];
                Globals.passBDADD = args[3];

                sqlProvider provider = new sqlProvider(Globals.instanciaBDADD, Globals.usuarioBDADD, Globals.passBDADD);
                provider.validateProductVersion();
            }
        }

        public class Globals
        {
            public static string instanciaBDADD = "";
            public static string usuarioBDADD = "";
            public static string passBDADD = "";
            /// <summary>
            /// Joined to the file name with no separator, so "C:\out\" gives
            /// "C:\out\SQLProductVersionResult.tmp".
            /// </summary>
            public static string rutaApp = "";
        }
    }
}
