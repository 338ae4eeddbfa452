// Stand-in for the NUIAnimation UI-animation plug-in. The scripts import its namespace and use none of its
// members; another assembly sees a namespace only through a type in it, so it holds one empty type.
namespace NUIAnimation
{
    static class Imported { }
}
