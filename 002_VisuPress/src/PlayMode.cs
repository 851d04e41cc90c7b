/*
 * Playback state with Play 0, Pause 1 and None 2.
 */
using System.ComponentModel;

namespace VisuPress
{
  public enum PlayMode
  {
    [Description("Play")]
    Play = 0,

    [Description("Pause")]
    Pause = 1,
    [Description("None")]
    None = 2
  }
}
