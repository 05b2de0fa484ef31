using System.Collections.Generic;
using Belvatix.Global;
using Belvatix.Scenario;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 31: the debug tools and the scenario classes, placed as a scene would place them.</summary>
    public class DebugToolsTests
    {
        /// <summary>A trigger a test fires by hand.</summary>
        internal class HandTrigger : SpScenarioStepTrigger
        {
            public bool active;
            protected override void DoActivate() { active = true; }
            protected override void DoDeactivate() { active = false; }
            public void FireNow() { Fire(); }
        }

        internal class CountingPart : SpScenarioStepPart
        {
            public int runs, stops;
            protected override void DoRun() { runs++; }
            protected override void DoStop() { stops++; }
        }

        static GameObject Step(string name, GameObject next, bool markCompleted)
        {
            GameObject step = new GameObject(name);
            new GameObject("triggers_begin", typeof(HandTrigger)).transform.SetParent(step.transform);
            new GameObject("triggers_end", typeof(HandTrigger)).transform.SetParent(step.transform);
            GameWorld.SetField(step.transform.Find("triggers_end").GetComponent<HandTrigger>(), "_nextStepObjOriginal", next);
            step.AddComponent<CountingPart>();
            GameWorld.SetField(step.AddComponent<SpScenarioStep>(), "_isNeedMarkScenarioCompleted", markCompleted);
            return step;
        }

        static HandTrigger Trigger(SpScenario scenario, string name)
        {
            return ((SpScenarioStep)GameWorld.GetField(scenario, "_curStep")).transform.Find(name).GetComponent<HandTrigger>();
        }

        [Fact]
        public void ScenarioRunsItsTwoStepsOneAfterTheOther()
        {
            GameWorld.NewDevice();
            SpScenario scenario = new GameObject("Scenario").AddComponent<SpScenario>();
            GameWorld.SetField(scenario, "_startStepOriginal", Step("First", Step("Second", null, true), false));
            List<string> calls = new List<string>();
            scenario.Run(s => calls.Add("finished"), s => calls.Add("completed"));

            SpScenarioStep first = (SpScenarioStep)GameWorld.GetField(scenario, "_curStep");
            Assert.Equal("First(Clone)", first.name);
            Assert.Same(scenario.transform, first.transform.parent);
            Trigger(scenario, "triggers_begin").FireNow();
            Assert.Equal(1, first.GetComponent<CountingPart>().runs);
            Assert.False(first.transform.Find("triggers_begin").GetComponent<HandTrigger>().active);
            Trigger(scenario, "triggers_end").FireNow();
            Assert.Equal(1, first.GetComponent<CountingPart>().stops);

            SpScenarioStep second = (SpScenarioStep)GameWorld.GetField(scenario, "_curStep");
            Assert.Equal("Second(Clone)", second.name);
            Assert.Equal(new[] { "completed" }, calls);
            GameWorld.Run(0.1f);
            Assert.True(first == null);

            Trigger(scenario, "triggers_begin").FireNow();
            Trigger(scenario, "triggers_end").FireNow();
            Assert.Equal(new[] { "completed", "finished" }, calls);
        }

        [Fact]
        public void TestButtonRunsItsActionWhenClicked()
        {
            GameWorld.NewDevice();
            int tickRate = 0;
            SpEventDispatcher.sharedInstance.Subscribe("on_need_gs_limit_tickrate", p => tickRate = p.GetValue<int>("tick_rate_to_request"));
            GameObject button = new GameObject("BtnLimitTickRate", typeof(Button), typeof(TestLimitTickRate));

            Assert.True(button.GetComponent<Button>().Press());
            Assert.Equal(15, tickRate);
        }
    }
}
