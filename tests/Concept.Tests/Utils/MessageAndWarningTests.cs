/*
 * Checks that MessageCollection, used through IMessageCollector, joins added messages into one
 * text, and that WarningCollection returns warnings by severity. It also checks that a warning
 * keeps its call-back only if the static GoToErrorEnabled flag was on when the warning was added.
 */
using System;
using System.Linq;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.Utils
{
    /// <summary>
    /// WarningCollection.GoToErrorEnabled is static: every test that sets it is in this class.
    /// </summary>
    public class MessageAndWarningTests
    {
        [Fact]
        public void MessagesAreCollectedAndJoinedAsText()
        {
            var messages = new MessageCollection();
            IMessageCollector collector = messages;

            collector.Add("first");
            collector.Add("second");

            // Every message, the last one included, is followed by Environment.NewLine.
            Assert.Equal("first" + Environment.NewLine + "second" + Environment.NewLine, messages.Text);
        }

        [Fact]
        public void WarningsComeMostSevereFirstAndKeepCallBacksOnlyWhenEnabled()
        {
            EventHandler callBack = (sender, e) => { };
            IWarningCollector warnings = new WarningCollection();
            try
            {
                // The flag is read at each Add, so switching it between calls decides which
                // warnings keep their call-back.
                WarningCollection.GoToErrorEnabled = false;
                warnings.Add("a", "info", WarningSeverity.Informational, callBack);
                WarningCollection.GoToErrorEnabled = true;
                warnings.Add("b", "critical", WarningSeverity.Critical, callBack);
                warnings.Add("c", "serious", WarningSeverity.Serious, null);
            }
            finally
            {
                // Resetting in finally leaves the static flag off for other tests even if an Add
                // throws.
                WarningCollection.GoToErrorEnabled = false;
            }

            var sorted = warnings.Warnings.ToList();

            // The order is critical, serious, info, which is not the order in which the warnings
            // were added.
            Assert.Equal(new[] { "critical", "serious", "info" }, sorted.Select(w => w.Message));
            Assert.True(sorted[0].HasCallBack);
            // The informational warning was given a call-back while the flag was off, so none is
            // kept.
            Assert.False(sorted[2].HasCallBack);
        }
    }
}
