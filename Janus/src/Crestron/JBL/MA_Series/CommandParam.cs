/*
 * Pairs a command name with one value from each of MaSeries' SerialJoin, AnalogJoin and
 * DigitalJoin.
 */
namespace Janus.Crestron.JBL.MA_Series
{
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class CommandParam
    {
        public string Name { get; set; }
        public MaSeries.SerialJoin SerialJoin { get; set; }
        public MaSeries.AnalogJoin AnalogJoin { get; set; }
        public MaSeries.DigitalJoin DigitalJoin { get; set; }

        /// <summary>
        /// All four values are stored as given; null or duplicate names are not checked.
        /// </summary>
        public CommandParam(string name, MaSeries.SerialJoin serialJoin, MaSeries.AnalogJoin analogJoin, MaSeries.DigitalJoin digitalJoin)
        {
            Name = name;
            SerialJoin = serialJoin;
            AnalogJoin = analogJoin;
            DigitalJoin = digitalJoin;
        }
    }
}
