using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using MeasuringComponents;
using Xunit;

namespace VisuPress.Tests
{
    /// <summary>
    /// The binding of the two comparison instances: the reference's reply with statistic
    /// frames of some ten thousand values passes the binding's message encoder and size limit,
    /// which WCF's defaults (64 KB, arrays of 16384 items) refuse.
    /// </summary>
    public class ComparisionBindingTests
    {
        [Fact]
        public void AReplyWithStatisticFramesPassesTheComparisionBinding()
        {
            NetNamedPipeBinding binding = ComparisionServiceImpl.CreateBinding();
            MessageEncoder encoder = binding.CreateBindingElements().Find<MessageEncodingBindingElement>().CreateMessageEncoderFactory().Encoder;
            var frame = new FrameStatistic(0f, 600f, 120f, 30000, 40, new float[20000]);

            var stream = new MemoryStream();
            encoder.WriteMessage(Message.CreateMessage(encoder.MessageVersion, "GetStatisticFramesFromReference", new[] { frame, frame }), stream);
            stream.Position = 0;

            Assert.True(stream.Length <= binding.MaxReceivedMessageSize);
            FrameStatistic[] received = encoder.ReadMessage(stream, int.MaxValue).GetBody<FrameStatistic[]>();
            Assert.Equal(20000, received[1].SensorValues.Length);
        }
    }
}
