/*
 * Android-style message handler: messages sent with a delay are handed to the callback later, on
 * the thread that created the handler when that thread runs a Windows Forms message loop (its
 * synchronization context), otherwise on a timer thread.
 */
using System;
using System.Threading;

namespace JalvoVan.Framework
{
	public class JMessage
	{
		public int		what;
		public object	obj;
	}

	public class JHandler
	{
		private JHandlerCallback		mCallback;
		private SynchronizationContext	mContext;

		public JHandler(JHandlerCallback callback)
		{
			mCallback = callback;
			mContext = SynchronizationContext.Current;
		}

		public void	sendMessageDelayed(JMessage msg, long delay)
		{
			Schedule(msg, delay);
		}

		/// <summary>
		/// Returns true when the message could not be scheduled, false when it will be delivered.
		/// </summary>
		public bool	sendEmptyMessageDelayed(int what, long delay)
		{
			JMessage	msg = new JMessage();
			msg.what = what;
			return !Schedule(msg, delay);
		}

		private bool	Schedule(JMessage msg, long delay)
		{
			try {
				Timer	timer = null;
				timer = new Timer(delegate(object state) {
					timer.Dispose();
					if (mContext != null)	mContext.Post(delegate(object m) { Deliver((JMessage)m); }, msg);
					else					Deliver(msg);
				}, null, Timeout.Infinite, Timeout.Infinite);
				// Started only once the variable holds the timer, which the callback disposes.
				timer.Change(Math.Max(0, delay), Timeout.Infinite);
				return true;
			} catch (Exception e) {
				MUtils.WriteLog("JHandler::Schedule", e);
				return false;
			}
		}

		private void	Deliver(JMessage msg)
		{
			try {
				mCallback.handleMessage(msg);
			} catch (Exception e) {
				MUtils.WriteLog("JHandler::handleMessage", e);
			}
		}
	}

	public class JSystem
	{
		public static long	currentTimeMillis()
		{
			return DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
		}
	}
}
