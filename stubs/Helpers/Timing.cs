// Stand-in for the maker's utility library Helpers: measuring run times and frame rates and
// signalling a wait handle after a delay.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace Helpers
{
    /// <summary>
    /// Measures how long a piece of work runs; the clock starts when the benchmark is created.
    /// </summary>
    public class Benchmark
    {
        #region Fields
        private readonly string m_strName;
        private readonly Stopwatch m_Stopwatch = Stopwatch.StartNew();
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the benchmark and starts its clock.
        /// </summary>
        public Benchmark(string name)
        {
            m_strName = name;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Time measured so far (or up to Stop).
        /// </summary>
        public TimeSpan RunningTime
        {
            get { return m_Stopwatch.Elapsed; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Starts the clock again from zero.
        /// </summary>
        public void Start()
        {
            m_Stopwatch.Restart();
        }

        /// <summary>
        /// Stops the clock and returns the measured time, written to the trace output if asked.
        /// </summary>
        public TimeSpan Stop(bool bTraceResult = true)
        {
            m_Stopwatch.Stop();
            if (bTraceResult)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Benchmark {0}: {1:F1} ms", m_strName, m_Stopwatch.Elapsed.TotalMilliseconds));
            }

            return m_Stopwatch.Elapsed;
        }
        #endregion
    }

    /// <summary>
    /// Counts frames and gives the frame rate of the last second.
    /// </summary>
    public class CalculateFPS
    {
        #region Fields
        private readonly Stopwatch m_Stopwatch = Stopwatch.StartNew();
        private int m_nFrameCount = 0;
        private double m_dFPS = 0.0;
        #endregion

        #region Properties
        /// <summary>
        /// Frames per second, measured over the last full second, as text.
        /// </summary>
        public string FPS
        {
            get { return m_dFPS.ToString("F1", CultureInfo.CurrentCulture); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Counts one frame; once a second the rate is updated.
        /// </summary>
        public void Calculate()
        {
            m_nFrameCount++;
            double dElapsedSeconds = m_Stopwatch.Elapsed.TotalSeconds;
            if (dElapsedSeconds >= 1.0)
            {
                m_dFPS = m_nFrameCount / dElapsedSeconds;
                m_nFrameCount = 0;
                m_Stopwatch.Restart();
            }
        }
        #endregion
    }

    /// <summary>
    /// Sets a wait handle once a given time has passed.
    /// </summary>
    public class WaitBeforeSignalEvent
    {
        #region Fields
        private readonly EventWaitHandle m_WaitHandle;
        private readonly int m_nWaitTimeInMS;
        #endregion

        #region Constructor
        /// <summary>
        /// Prepares the signal; StartWaiting waits and then sets the handle.
        /// </summary>
        public WaitBeforeSignalEvent(EventWaitHandle waitHandle, int nWaitTimeInMS)
        {
            m_WaitHandle = waitHandle;
            m_nWaitTimeInMS = nWaitTimeInMS;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Blocks the calling thread for the wait time, then sets the handle.
        /// </summary>
        public void StartWaiting()
        {
            if (m_nWaitTimeInMS > 0)
            {
                Thread.Sleep(m_nWaitTimeInMS);
            }

            m_WaitHandle.Set();
        }
        #endregion
    }
}
