/*
 * Checks the demo's timeline and output: which scene the player shows at a given time in
 * milliseconds, that rendering past the end stops the music and disposes the window, the InOut
 * easing curve, and the format of the music buffer. Each test that needs a Demo builds its own
 * through Setup.MakeDemo.
 */
using SlimDX.DirectSound;
using LorneRel.Effects;
using Xunit;

namespace LorneRel.Tests
{
    public class DemoTests
    {
        [Fact]
        public void PlayerMovesToTheSecondSceneWhenTheFirstScenesLengthHasPassed()
        {
            Demo demo = Setup.MakeDemo();
            demo.Load();

            demo.Player.Render(0);
            Assert.IsType<SelnevexLogoEffect>(demo.Player.GetCurrentEffect());
            demo.Player.Render(7999);
            Assert.IsType<SelnevexLogoEffect>(demo.Player.GetCurrentEffect());
            demo.Player.Render(8001);
            Assert.IsType<BananaEffect>(demo.Player.GetCurrentEffect());
            Assert.Equal(8000, demo.Player.GetCurrentEffectDuration());
        }

        [Fact]
        public void RenderPastTheTotalLengthStopsTheMusicAndClosesTheWindow()
        {
            Demo demo = Setup.MakeDemo();
            demo.Load();
            demo.Music.Play(0, PlayFlags.None);

            // 100999 still lies inside the timeline; 101001 lies past its end.
            demo.Player.Render(100999);
            Assert.Equal(BufferStatus.Playing, demo.Music.Status);
            Assert.False(demo.Form.IsDisposed);

            demo.Player.Render(101001);
            Assert.Equal(BufferStatus.None, demo.Music.Status);
            Assert.True(demo.Form.IsDisposed);
        }

        [Fact]
        public void InOutEasesFromZeroToOneAndBackToZero()
        {
            Assert.Equal(0, DemoUtil.InOut(0, 0.25f), 4);
            Assert.Equal(0.5f, DemoUtil.InOut(0.125f, 0.25f), 4);
            Assert.Equal(1, DemoUtil.InOut(0.5f, 0.25f), 4);
            Assert.Equal(0.5f, DemoUtil.InOut(0.875f, 0.25f), 4);
            Assert.Equal(0, DemoUtil.InOut(1, 0.25f), 4);
        }

        [Fact]
        public void MusicBufferHoldsTheDecodedOggInTheFilesFormat()
        {
            Demo demo = Setup.MakeDemo();

            // Content/Music/LorneRel.ogg is mono at 22050 Hz.
            Assert.Equal(1, demo.Music.Format.Channels);
            Assert.Equal(22050, demo.Music.Format.SamplesPerSecond);
            Assert.Equal(16, demo.Music.Format.BitsPerSample);
            // One channel of 16 bits makes a block of 2 bytes, and 22050 blocks a second give
            // 22050 × 2 = 44100 bytes a second.
            Assert.Equal(2, demo.Music.Format.BlockAlignment);
            Assert.Equal(44100, demo.Music.Format.AverageBytesPerSecond);
        }
    }
}
