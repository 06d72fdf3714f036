/*
 * Three states a node can hold: untested, open or closed.
 */
namespace Telvirio.Path
{
    public enum NodeState
    {
        Untested,
        Open,
        Closed
    }
}
