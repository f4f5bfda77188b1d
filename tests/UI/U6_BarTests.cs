/*
 * Checks that a quest goal's tapered progress bar eases toward the goal's progress, stays hidden
 * while too narrow, grows from the background's left edge, and raises its completion event exactly
 * once when full. The bar's private fields are wired by name, then the goal is populated twice
 * with the engine advanced between steps.
 */
using UnityEngine;
using Xunit;

namespace Tests.UI
{
    public class U6_BarTests : EngineTest
    {
        [Fact]
        public void U6_QuestGoalBarEasesToProgressAndCompletes()
        {
            var bar = Gameplay.G1_Tests.Fill(new GameObject("bar").AddComponent<TaperedRectangleProgressBar>());
            var bg = new GameObject("bg").AddComponent<RectTransform>(); bg.sizeDelta = new Vector2(200, 20); bg.anchoredPosition = new Vector2(10, 0);
            var fill = new GameObject("fill").AddComponent<RectTransform>();
            foreach (var (f, v) in new (string, object)[] { ("_background", bg), ("_progress", fill), ("_animationRate", 1f), ("_hideWidthFloor", 8f) }) Set(bar, f, v);
            int done = 0; Get<UnityEngine.Events.UnityEvent>(bar, "_onComplete").AddListener(() => done++);
            var goal = Gameplay.G1_Tests.Fill(new GameObject("goal").AddComponent<QuestViewQuestGoal>());
            Set(Get<object>(goal, "_components"), "taperedRectangleProgressBar", bar);

            goal.Populate(new GetPlayerQuestsResponse.SimpleQuest.Goal { goal = 4, progress = 1 });
            EngineHost.RunFor(0.03f);
            Assert.False(fill.gameObject.activeSelf); // a sliver stays hidden
            EngineHost.RunFor(0.5f); // eases to 1/4 and stops, growing from the left edge
            // A quarter of the 200 wide background is 50. The background's left edge is at 10 -
            // 100 = -90, so the fill's centre sits at -90 + 25 = -65.
            Assert.Equal((50f, 20f, -65f), (fill.sizeDelta.x, fill.sizeDelta.y, fill.anchoredPosition.x));
            Assert.True(fill.gameObject.activeSelf && done == 0);
            goal.Populate(new GetPlayerQuestsResponse.SimpleQuest.Goal { goal = 4, progress = 4 });
            EngineHost.RunFor(1f);
            Assert.Equal((200f, 1), (fill.sizeDelta.x, done)); // full: the complete event, once
        }
    }
}
