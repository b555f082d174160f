// Stand-in for Android's host: creates the [Application] class and calls OnCreate, then the MainLauncher
// activity and its OnCreate, all on one UI thread; prints what the phone would show and delivers touches.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Android
{
    public static class Launcher
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly List<string> output = new List<string>();
        static Thread uiThread;

        /// <summary>Runs after each piece of UI work; the Forms platform uses it to show the current page.</summary>
        internal static event Action Idle;

        public static App.Application Application { get; private set; }
        public static App.Activity Activity { get; private set; }

        public static string[] Output
        {
            get { lock (output) return output.ToArray(); }
        }

        public static void Print(string line)
        {
            lock (output) output.Add(line);
            Console.WriteLine(line);
        }

        internal static bool OnUiThread => Thread.CurrentThread == uiThread;

        internal static void Post(Action action) => queue.Add(action);

        /// <summary>Starts the app of the given assembly, hands each line typed on the console to the page on screen as a
        /// touch, and keeps running until the process is stopped.</summary>
        public static void Run(Assembly head)
        {
            Start(head);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var touch = line;
                if (touch.Trim() != "") Post(() => Xamarin.Forms.AndroidScreen.Touch(touch));
            }
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts the UI thread and the app of the given assembly on it, and returns once started.</summary>
        public static void Start(Assembly head)
        {
            uiThread = new Thread(Loop) { IsBackground = true, Name = "main" };
            uiThread.Start();
            Invoke(() =>
            {
                var appType = head.GetTypes().First(t => t.GetCustomAttribute<App.ApplicationAttribute>() != null);
                Application = (App.Application)Activator.CreateInstance(appType, IntPtr.Zero, Runtime.JniHandleOwnership.DoNotTransfer);
                Application.OnCreate();
                var activityType = head.GetTypes().First(t => t.GetCustomAttribute<App.ActivityAttribute>()?.MainLauncher == true);
                Activity = (App.Activity)Activator.CreateInstance(activityType);
                Activity.Intent = new Content.Intent();
                Activity.Create(null);
            });
        }

        /// <summary>Runs an action on the UI thread and waits for it, as a user's touch would.</summary>
        public static void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        public static T Invoke<T>(Func<T> func)
        {
            if (OnUiThread) return func();
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = func(); } catch (Exception e) { error = e; } finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) throw new InvalidOperationException(error.Message, error);
            return result;
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                    Idle?.Invoke();
                }
                catch (Exception e)
                {
                    Print("Unhandled exception on the UI thread: " + e);
                }
            }
        }

        class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
