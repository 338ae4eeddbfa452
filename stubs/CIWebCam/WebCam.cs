// Stand-in for the CI.WebCam webcam plug-in. SendScreen imports its namespace and uses none of its members;
// another assembly sees a namespace only through a type in it, so it holds one empty type.
namespace CI.WebCam
{
    static class Imported { }
}
