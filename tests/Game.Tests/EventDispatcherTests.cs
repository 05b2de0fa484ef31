/*
 * Checks how SpEventDispatcher behaves when handlers change its subscriber list during a Send.
 * Each test uses its own dispatcher and records call order in a list. One test shows that a
 * handler which unsubscribes itself runs once. The other shows that a removal made by an earlier
 * handler takes effect in the same Send, while an addition is first called on the next Send.
 */
using System.Collections.Generic;
using Belvatix.Global;
using Xunit;

namespace Game.Tests
{
    public class EventDispatcherTests
    {
        [Fact]
        public void HandlerThatUnsubscribesItselfWhileSentStopsAfterOneCall()
        {
            SpEventDispatcher dispatcher = new SpEventDispatcher();
            List<string> calls = new List<string>();
            System.Action<SpEventParam> once = null;
            once = p =>
            {
                calls.Add("once " + p.GetValue<int>("n"));
                dispatcher.Unsubscribe("ev", once, true);
            };
            dispatcher.Subscribe("ev", once);
            dispatcher.Subscribe("ev", p => calls.Add("always " + p.GetValue<int>("n")));

            dispatcher.Send("ev", "n", 1, true);
            dispatcher.Send("ev", "n", 2);

            // Trace: Send 1 calls once, which removes itself, then always; Send 2 finds only
            // always.
            Assert.Equal(new[] { "once 1", "always 1", "always 2" }, calls);
        }

        [Fact]
        public void HandlerRemovedByAnEarlierHandlerIsNotCalled()
        {
            SpEventDispatcher dispatcher = new SpEventDispatcher();
            List<string> calls = new List<string>();
            System.Action<SpEventParam> second = p => calls.Add("second");
            System.Action<SpEventParam> third = p => calls.Add("third");
            dispatcher.Subscribe("ev", p =>
            {
                calls.Add("first");
                dispatcher.Unsubscribe("ev", second);
                dispatcher.Subscribe("ev", third);
            });
            dispatcher.Subscribe("ev", second);

            dispatcher.Send("ev", false);
            // During the first Send, second is removed before its turn, and third, although just
            // added, is not called.
            Assert.Equal(new[] { "first" }, calls);
            dispatcher.Send("ev", false);
            // On the second Send, first runs and subscribes third again, yet third is expected to
            // appear only once.
            Assert.Equal(new[] { "first", "first", "third" }, calls);
        }
    }
}
