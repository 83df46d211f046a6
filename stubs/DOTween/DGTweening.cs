// Stand-in for DOTween (Demigiant, namespace DG.Tweening): the first commit imports the namespace and calls nothing in it.
namespace DG.Tweening
{
    internal static class DOTweenNamespace
    {
    }
}
