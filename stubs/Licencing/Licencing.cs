// Stand-in for the client of the maker's licence server (de.priritix.ls.Licencing), which can't be
// had here. It never reaches a server and always refuses an activation: no licence, no activation
// code. The activation check of the program stays in force.
namespace de.priritix.ls.Licencing
{
    public class Licencing
    {
        /// <summary>
        /// Asks the licence server to activate a product. This stand-in always refuses and says why in sError.
        /// </summary>
        public bool ActivateProductExt(string sUser, string sPasswordHash, string sApplication, string sVersion,
            string sLicenceId, string sComment, string sReserved, string sProductCode, string sAdditionalInfo,
            ref string sMatrixLicence, out string sActivationCode, out string sError)
        {
            sActivationCode = "";
            sError = "Activation refused: the licence server is not available (stand-in).";
            return false;
        }
    }
}
