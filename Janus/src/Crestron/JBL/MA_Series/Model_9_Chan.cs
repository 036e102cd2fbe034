/*
 * Both classes inherit every Model_7_Chan table unchanged.
 */
namespace Janus.Crestron.JBL.MA_Series
{
    internal class Model_9_Chan : Model_7_Chan
    {
    }

    internal class Model_MA9100HP : Model_9_Chan
    {
    }
}
