/*
 * Delegate type for passing a single float level to a listener.
 */
namespace Janus.Components
{
    public delegate void LevelCallback(float level);
}
