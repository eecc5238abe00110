/*
 * Runs a destination's test against a clone of its configuration while a marquee bar is shown, and
 * closes when the test reports success, failure or cancellation. The Shown handler starts the test
 * and attaches three handlers; each sets Result, forwards the event to the real destination's test
 * when that is a DestinationTestBase, then closes the form, and FormClosed detaches them. Callers
 * read Result after closing; null means cancelled or never started.
 */
#region Using Directives

using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Resources;

#endregion

namespace Net.Tortevik.Destination.CommonControls.Configuration
{
	public partial class TestProgressForm : Form
	{
		public TestProgressForm()
		{
			InitializeComponent();
		}

		public IBackupDestination Destination { get; set; }
		protected IDestinationTest Test { get; private set; }

		private void CancelButtonClick(object sender, EventArgs e)
		{
			IBackupDestination destination = Destination;
			if (destination != null)
			{
				// The running test is the clone's, started when the form was shown.
				IDestinationTest test = Test;
				test.CancelTest();
				progressLabel.Text = Strings.TestCancellingText;
			}
			Close();
		}

		private void TestProgressFormFormClosing(object sender, FormClosingEventArgs e)
		{
		}

		private void TestProgressFormShown(object sender, EventArgs e)
		{
			// Cleared so a form shown again does not keep the result of an earlier run.
			Result = null;
			
			IBackupDestination destination = Destination;
			if (destination == null)
			{
				return;
			}
			// The test runs on a fresh destination built from the cloned configuration, not on
			// Destination itself; the handlers below relay its outcome to Destination.Test.
			IDestinationConfiguration configuration = destination.Configuration.Clone() as IDestinationConfiguration;
			IDestinationTest test = configuration.CreateDestination().Test;
			test.TestException += OnTestException;
			test.TestCancelled += OnTestCancelled;
			test.TestSuccess += OnTestSuccess;
			progressLabel.Text = Strings.TestRunningText;
			// Stored before TestAsync so the cancel button and FormClosed can reach the test even
			// if it finishes quickly.
			Test = test;
			test.TestAsync();
		}

		public class TestResult
		{
			public TestResult(bool success, string message, string title)
			{
				Success = success;
				Message = message;
				Title = title;
			}
			
			public bool Success { get; private set; }
			public string Message { get; private set; }
			public string Title { get; private set; }
		}
		
		private void TestProgressFormFormClosed(object sender, FormClosedEventArgs e)
		{
			IDestinationTest test = Test;
			if (test != null)
			{
				test.TestException -= OnTestException;
				test.TestCancelled -= OnTestCancelled;
				test.TestSuccess -= OnTestSuccess;
			}
		}

		private void OnTestException(object sender, DestinationExceptionEventArgs e)
		{
			IDestinationTest test = sender as IDestinationTest;
			StringBuilder builder = new StringBuilder();
			// Walks the InnerException chain, one message per line: an outer "Upload failed"
			// wrapping "Timeout" gives "Upload failed", a newline, then "Timeout".
			for (Exception ex = e.Exception; ex != null; ex = ex.InnerException)
			{
				if (builder.Length > 0)
				{
					builder.Append(Environment.NewLine);
				}
				builder.Append(ex.Message);
			}
			Result = new TestResult(false, builder.ToString(), test.TestTitle);
			// Forwarded so listeners on the real destination's test see the outcome even though
			// the clone ran it.
			DestinationTestBase internalTest = Destination != null ? Destination.Test as DestinationTestBase : null;
			if (internalTest != null)
			{
				internalTest.RaiseTestException(e);
			}
			Close();
		}
		
		private void OnTestCancelled(object sender, EventArgs e)
		{
			// Cancellation leaves Result null, the same as a test that never started.
			Result = null;
			DestinationTestBase internalTest = Destination != null ? Destination.Test as DestinationTestBase : null;
			if (internalTest != null)
			{
				internalTest.RaiseTestCancelled(e);
			}
			Close();
		}
		
		private void OnTestSuccess(object sender, EventArgs e)
		{
			IDestinationTest test = sender as IDestinationTest;
			Result = new TestResult(true, test.TestSuccessfullyText, test.TestTitle);
			DestinationTestBase internalTest = Destination != null ? Destination.Test as DestinationTestBase : null;
			if (internalTest != null)
			{
				internalTest.RaiseTestSuccess(e);
			}
			Close();
		}
		
		public TestResult Result { get; private set; }
	}
}
