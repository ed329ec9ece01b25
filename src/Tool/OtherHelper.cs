/*
 * Two small schedulers built on async void methods. TimerTask runs an action once after a delay
 * that can be reset or cancelled. KeepRunningTask repeats an action at a fixed interval until
 * stopped. Both poll a flag, and callers cannot await them.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using System.Windows.Forms;


namespace Tool
{
    //延时执行任务
    public class TimerTask
    {
        private int timeLeft;
        private bool cancel;
        public TimerTask()
        {
        }
        public async void Run(Action action, int delayTime)
        {
            timeLeft = delayTime;
            while (timeLeft != 0)
            {
                // Waits in steps of at most 100 ms, so Cancel and SetNewTrigTime take effect
                // within one step. A delay of 250 waits 100, then 100, then 50.
                int temp = timeLeft > 100 ? 100 : timeLeft;
                timeLeft -= temp;
                await Task.Delay(temp);
                if (cancel)
                    return;
            }
      
                action.Invoke();
   
        }
        public void SetNewTrigTime(int newTime)
        {
            // Replaces the remaining time, so the countdown continues from newTime at the next
            // step.
            timeLeft = newTime;
        }
        public void Cancel()
        {
            cancel = true;
        }
    }
    //异步启动并一直监控
    public class KeepRunningTask
    {
        public bool cancelled;
        bool stop;

        public KeepRunningTask()
        {
        }
        public async void Run(Action action, int interval,bool runOnNewThread = false)
        {
            if(runOnNewThread)
            {
                await Task.Run(()=> {
                    do
                    {
                        // Sleeps before each call, so the first action runs one interval after
                        // Run. After Stop, the loop exits at its next check without invoking the
                        // action again.
                        System.Threading.Thread.Sleep(interval);
                        if (!stop)
                        {
                            action.Invoke();
                        }
                    }
                    while (!stop);
               
                    cancelled = true;
                    return;
                });

            }
            else
            {
                do
                {
                    // Without runOnNewThread, each continuation resumes on the calling context, so
                    // the action started from a UI thread runs on that thread.
                    await Task.Delay(interval);
                    if (!stop)
                    {
                        action.Invoke();
                    }
                }
                while (!stop);
                // cancelled is set only after the loop has exited, which tells a caller the action
                // will not run again.
                cancelled = true;
            }
        }
        public void Stop()
        {
            stop = true;
        }
    }
}
