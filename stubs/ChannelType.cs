// Stand-in for ChannelType of the maker's library Attocube.Common.Native.
namespace Attocube.Common.Native
{
    public enum ChannelType
    {
        Pos0,
        Pos1,
        Pos2
    }
}
