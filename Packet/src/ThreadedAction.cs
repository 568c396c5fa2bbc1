using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

// Runs work on a worker thread; a coroutine yields on the result until the work has finished.
public static class ThreadedAction
{
	private class Job : Yieldable
	{
		public bool finished;
		public Exception error;

		// an error nobody took is thrown to the coroutine waiting on the job
		public override bool isDone
		{
			get
			{
				if (error != null)
				{
					// Capture keeps the worker's stack trace on the rethrow.
					ExceptionDispatchInfo.Capture(error).Throw();
				}
				return finished;
			}
		}
	}

	// onDone runs on the main thread with the work's error (null when none)
	public static Yieldable StartCoroutine(Action action, Action<Exception> onDone)
	{
		Job job = new Job();
		// The continuation is posted to the main thread, so finished, error and onDone are set
		// where isDone is read.
		Task.Run(action).ContinueWith(task => UnityEngine.EngineLoop.Post(() =>
		{
			// GetBaseException unwraps the AggregateException that the task wraps errors in.
			Exception error = task.IsFaulted ? task.Exception.GetBaseException() : null;
			job.finished = true;
			if (onDone != null)
			{
				onDone(error);
			}
			else
			{
				job.error = error;
			}
		}));
		return job;
	}
}
