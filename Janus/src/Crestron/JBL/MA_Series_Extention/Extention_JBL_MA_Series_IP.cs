/*
 * Subclasses Extension without adding behavior; the constructor does nothing extra.
 */
namespace Janus.Crestron.JBL.MA_Series_Extention
{
    public class Extention_JBL_MA_Series_IP : ExtensionSolution.Extension
    {
        public Extention_JBL_MA_Series_IP()
        {
        }
    }
}
