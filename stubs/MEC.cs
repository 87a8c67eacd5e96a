// Stand-in for the MEC coroutine library's namespace: the game's scripts name it in a using
// directive and call nothing in it.
namespace MEC
{
}
