/*
 * Checks the comparison service in two phases on one instance. First, with no handlers attached,
 * each operation returns its fallback: true for Ping, false for the toolbar notification, -1 for
 * the count and screen index, and null for the rest. Then handlers are attached, and the same
 * calls return what those handlers give. The fallback checks must run before any subscription,
 * because the handlers stay attached to the shared instance.
 */
using System.Threading.Tasks;
using MeasuringComponents;
using VisuPressPlugins;
using Xunit;

namespace VisuPress.Tests
{
    /// <summary>
    /// The comparison service the other VisuPress instance calls over WCF: each operation
    /// forwards to its event and answers the default when nobody subscribed.
    /// NotifyFinishComparision is left out: its body calls Application.Current.Shutdown.
    /// </summary>
    public class ComparisionServiceTests
    {
        [Fact]
        public async Task OperationsForwardToTheirEventsOrAnswerTheDefault()
        {
            var service = new ComparisionServiceImpl(VisuPressComparisionInstanceType.ReferenceRecording);

            // Ping answers true even with nothing subscribed, unlike the other operations, which
            // fall back to false, -1 or null.
            Assert.True(await service.Ping());
            Assert.False(await service.NotifyPressAnalyseToolbarButton("Max"));
            Assert.Equal(-1, service.GetSensorCountFromReference());
            Assert.Null(service.GetRecordDescriptionAndDateFromReference());
            Assert.Null(service.GetIsTaraSelectedInReference());
            Assert.Null(service.GetScaleMaximumFromReference());
            Assert.Null(await service.GetStatisticFramesFromReference(StatisticFrameType.Max, true));
            Assert.Equal(-1, service.GetReferenceScreenIndex());

            // pressedButton stays null unless the handler runs, so the later equality check proves
            // that the button name was passed through.
            string pressedButton = null;
            var frames = new FrameStatistic[0];
            service.AnalyseToolbarButtonPressed += name => { pressedButton = name; return Task.FromResult(true); };
            service.ReferenceSensorCountRequest += () => 2;
            service.IsTaraSelectedInReferenceRequest += () => false;
            service.ScaleMaximumFromReferenceRequest += () => 600f;
            // The handler returns the frames only for Max with tared true. The Assert.Same below
            // therefore also proves that both arguments reach the handler unchanged.
            service.StatisticFramesFromReferenceRequest += (type, tared) => Task.FromResult(type == StatisticFrameType.Max && tared ? frames : null);

            Assert.True(await service.NotifyPressAnalyseToolbarButton("Max"));
            Assert.Equal("Max", pressedButton);
            Assert.Equal(2, service.GetSensorCountFromReference());
            Assert.False(service.GetIsTaraSelectedInReference());
            Assert.Equal(600f, service.GetScaleMaximumFromReference());
            Assert.Same(frames, await service.GetStatisticFramesFromReference(StatisticFrameType.Max, true));
        }
    }
}
