// Stand-in for Rewired (the input library): the game only names its namespace.
namespace Rewired
{
    internal class ReInput
    {
    }
}
