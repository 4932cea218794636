/*
 * Builds a ScrollRect with its content on an inactive object and adds ScrollRectResetOnShow. It
 * then activates the object, scrolls to 0.2, and checks that ResetToTop sets the vertical
 * normalized position to 1, the top of a ScrollRect.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ScrollRectResetOnShowTests : WorldTest
    {
        [Fact]
        public void ResetToTop_PutsTheListOnItsOwnObjectBackAtTheTop()
        {
            var go = new GameObject("Choices List", typeof(RectTransform));
            go.SetActive(false);
            var scroll = go.AddComponent<ScrollRect>();
            var content = new GameObject("Content", typeof(RectTransform));
            content.transform.SetParent(go.transform, false);
            scroll.content = (RectTransform)content.transform;
            var reset = go.AddComponent<ScrollRectResetOnShow>();
            go.SetActive(true);
            // The position is changed after activation, so only the direct ResetToTop call can
            // bring it back to 1.
            scroll.verticalNormalizedPosition = 0.2f;

            reset.ResetToTop();

            Assert.Equal(1f, scroll.verticalNormalizedPosition);
        }
    }
}
