/*
 * The four states a DirectShow filter graph can be in, including having no graph.
 */
namespace Acquisition_Agent.DirectShow
{
    public enum DsGraphState
    {
        NoGraph,
        Stopped,
        Paused,
        Running
    }
}
