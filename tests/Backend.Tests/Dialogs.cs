using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Net.Tortevik.Destination.Core;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Finds the controls of a settings view and runs the message loop while a view or destination updates itself.
    /// </summary>
    internal static class Dialogs
    {
        private static readonly BlockingCollection<Action> DialogSteps = StartDialogThread();

        /// <summary>
        /// The one thread that holds every test's forms. Mono posts each WinForms background completion to the
        /// thread that made the first control, while xunit goes on with the next test on another thread once a
        /// test's background operation outlives it.
        /// </summary>
        private static BlockingCollection<Action> StartDialogThread()
        {
            var steps = new BlockingCollection<Action>();
            var thread = new Thread(() =>
            {
                foreach (var step in steps.GetConsumingEnumerable()) step();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return steps;
        }

        /// <summary>
        /// Runs a test's steps with forms on the dialog thread, without the context an earlier test left there,
        /// and rethrows their failure.
        /// </summary>
        internal static void OnDialogThread(Action test)
        {
            ExceptionDispatchInfo failure = null;
            using (var done = new ManualResetEventSlim())
            {
                DialogSteps.Add(() =>
                {
                    SynchronizationContext.SetSynchronizationContext(null);
                    try
                    {
                        test();
                    }
                    catch (Exception e)
                    {
                        failure = ExceptionDispatchInfo.Capture(e);
                    }
                    done.Set();
                });
                done.Wait();
            }
            failure?.Throw();
        }

        /// <summary>
        /// Every control of type T below parent, each parent before its children.
        /// </summary>
        internal static List<T> FindAll<T>(Control parent) where T : Control
        {
            var result = new List<T>();
            foreach (Control child in parent.Controls)
            {
                if (child is T found) result.Add(found);
                result.AddRange(FindAll<T>(child));
            }
            return result;
        }

        internal static T Find<T>(Control parent) where T : Control
        {
            return FindAll<T>(parent).First();
        }

        /// <summary>
        /// Runs the message loop until the condition holds, 20 seconds at the most, and asserts it.
        /// </summary>
        internal static void Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// The configuration's destination once its background text update has ended, as the user sees it
        /// before acting, so that update does not race the test's own steps.
        /// </summary>
        internal static IBackupDestination Created(IDestinationConfiguration configuration)
        {
            var destination = configuration.CreateDestination();
            Until(() => !destination.IsBusy);
            return destination;
        }
    }
}
