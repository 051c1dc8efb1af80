// Stand-in for TextFx (text animation asset), written from the game's calls: AnimationManager.PlayAnimation counts its plays.
namespace TextFx
{
    public class TextFxAnimationManager
    {
        public int playCount;
        public float lastDelay;

        public void PlayAnimation(float p_delay = 0f)
        {
            playCount++;
            lastDelay = p_delay;
        }
    }

    public class TextFxTextMeshPro : TMPro.TextMeshPro
    {
        public TextFxAnimationManager AnimationManager = new TextFxAnimationManager();
    }

    public class TextFxTextMeshProUGUI : TMPro.TextMeshProUGUI
    {
        public TextFxAnimationManager AnimationManager = new TextFxAnimationManager();
    }
}
