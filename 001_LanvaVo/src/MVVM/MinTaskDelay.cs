using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace LanvaVo.MVVM
{
    /// <summary>
    /// Keeps a busy indicator up for a minimum time: StartTask notes the start and the minimum,
    /// FinishTask waits for whatever is left of it.
    /// </summary>
    public class MinTaskDelay
    {
        private readonly Stopwatch _stopwatch = new Stopwatch();
        private int _minMilliseconds;

        public void StartTask(int milliseconds)
        {
            _minMilliseconds = milliseconds;
            _stopwatch.Restart();
        }

        public Task FinishTask()
        {
            var remaining = _minMilliseconds - _stopwatch.ElapsedMilliseconds;
            return remaining > 0 ? Task.Delay(TimeSpan.FromMilliseconds(remaining)) : Task.FromResult(0);
        }
    }
}
