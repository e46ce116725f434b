// Stand-in for Unity's UI Image and VFX Graph's VisualEffect: nothing is drawn; an effect counts plays.
namespace UnityEngine.UI
{
    public class Image : Component
    {
        public RectTransform rectTransform => GetComponent<RectTransform>();
    }
}

namespace UnityEngine.VFX
{
    public class VisualEffect : Component
    {
        public int plays;

        public void Play() => plays++;
    }
}
