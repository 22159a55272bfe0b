using System;
using System.Threading;
using System.Messaging;
using Norbevik.Core;
using Norbevik.Core.DataManager;

namespace Norbevik.Core.QueueManager
{
	/// <summary>
	/// This is the main class of ixmevio.  This class is responsible for
	/// creating, opening and closing queues.  It is also in charge of
	/// submitting requests, reading messages, and processing messages.
	/// </summary>
	public class QueueMain
	{
		#region "Class variables"

		private const int NO_SESSION = -1;

		private TimeSpan mQueueTimeOut = TimeSpan.FromMilliseconds(1);
		private bool mTransactional;
		private int mSessionID = NO_SESSION;
		private enumQueueType mQueueType = enumQueueType.Custom;
		private string mSuffix = String.Empty;
		private System.Messaging.MessageQueue mQueue;
		private System.Messaging.Message mMessage;
		private enumQueueState mQueueState;

		private Log mLog;
		private Log.enumReturn mLogRet;

		#endregion

		#region "Properties"

		/// <summary>
		/// This is the MessageQueue object.  It gives direct access to the inner workings of
		/// the queue for those special cases that the ixmevio was not designed for.
		/// </summary>
		public System.Messaging.MessageQueue QueueHandle
		{
			get { return mQueue; }
			set { mQueue = value; }
		}

		/// <summary>
		/// This property indicates if a queue should be transactional.
		/// It is set from the kind of queue; a new queue is created in this mode.
		/// </summary>
		public bool Transactional
		{
			get { return mTransactional; }
			set { mTransactional = value; }
		}

		/// <summary>
		/// This property indicates the suffix being used by this ixmevio.
		/// </summary>
		public string Suffix
		{
			get { return mSuffix; }
			set { mSuffix = value; }
		}

		/// <summary>
		/// This property reflects the state of the queue.  Normal operation is Running.
		/// If someone pauses a queue, it is Paused.  If the queue is deleted, it is
		/// Deleted.
		/// </summary>
		public enumQueueState QueueState
		{
			get { return mQueueState; }
			set { mQueueState = value; }
		}

		/// <summary>
		/// Used with MSMQ to determine how long to wait for a message when peeking or
		/// receiving.  Default is 1 millisecond.
		/// </summary>
		public TimeSpan QueueTimeOut
		{
			get { return mQueueTimeOut; }
			set { mQueueTimeOut = value; }
		}

		#endregion

		#region "Constructors"

		/// <summary>
		/// This constructor creates a QueueManager that will look for the specified type of
		/// queue.  In addition to creating the object, this constructor also sets the suffix
		/// based on the type of queue and sets the type of queue to be transactional or
		/// not transactional.
		/// </summary>
		/// <param name="queueType"></param>
		public QueueMain(enumQueueType queueType, int sessionID, out enumReturn queueError)
		{
			queueError = enumReturn.NoError;
			try { 

				mSessionID = sessionID;
				mLog = new Log(out mLogRet);
				mLog.SessionID = mSessionID;		// Set the session ID of the Log object to mSessionID
				mLog.ServiceType = "Core";
				mLog.Source = "IxmeVio";

				mQueueType = queueType;

				// Set transactional property and suffix based on kind of queue
				switch (mQueueType) {
					case enumQueueType.Command:				// This is a command queue
						Transactional = false;
						Suffix = "Command";
						break;
					case enumQueueType.Request:				// This is the request queue for a class
						Transactional = true;
						Suffix = "Queue";
						break;
					case enumQueueType.Response:			// This is the response queue for a class
						Transactional = false;
						Suffix = "Response";
						break;
					case enumQueueType.Custom:				// This queue was just given a name
						Transactional = false;
						Suffix = String.Empty;
						break;
					default:
						queueError = enumReturn.Unknown;
						break;
				}
			}
			catch (System.SystemException) {
				queueError = enumReturn.Unknown;
			}
		}

		public QueueMain(enumQueueType queueType, out enumReturn queueError) : this(queueType, NO_SESSION, out queueError)
		{
		}

		#endregion

		#region "Destructors"

		~QueueMain()
		{
			Dispose();
		}

		/// <summary>
		/// This method is used by main to clean up all resources allocated before program
		/// terminates.
		/// </summary>
		public void Dispose()
		{
			try {
				enumReturn aRet;
				CloseQueue(out aRet);
				if (mLog != null) {
					mLog.Dispose();
					mLog = null;
				}
			}
			catch {
			}
			finally {
				System.GC.SuppressFinalize(this);
			}
		}
		#endregion

		#region "Methods"

		/// <summary>
		/// Use this method to open any queue without creating it.  This does not check if
		/// the queue is transactional.
		/// </summary>
		/// <param name="machine"></param>
		/// <param name="queueName"></param>
		/// <param name="messageTypes"></param>
		/// <param name="queueError"></param>
		/// <returns></returns>
		public bool OpenQueue(string machine, string queueName, Type[] messageTypes, out enumReturn QueueError)
		{
			string aQueueName = String.Empty;
			bool aOpened = false;

			try {

				QueueError = enumReturn.NoError;

				aQueueName = String.Format(@"FormatName:DIRECT=OS:{0}\Private$\{1}-{2}", machine, queueName, Suffix);
				mQueue = new MessageQueue(aQueueName);
				mQueue.MessageReadPropertyFilter.SetDefaults();
				mQueue.MessageReadPropertyFilter.CorrelationId = true;
				
				// Set up the asynchronous methods
				mQueue.PeekCompleted += new PeekCompletedEventHandler(AsyncPeekHandler);
				
				// This queue is now opened and running
				QueueState = enumQueueState.Running;
				aOpened = true;
			}
			catch (ThreadAbortException e) {
				throw e;
			}
			catch (System.SystemException e) {
				if (mSessionID != NO_SESSION) {
					if (mQueue != null) {
						mLog.AddValue("Queue", mQueue.Path, out mLogRet);
					}
					mLog.AddValue("location", "OpenQueue", out mLogRet);
					mLog.LogDebug(e, out mLogRet);
				}
				QueueState = enumQueueState.Unknown;
				QueueError = enumReturn.CreateFailed;
				aOpened = false;
			}
			return aOpened;
		}
		
		/// <summary>
		/// Create the specified type of queue.  This method does not let you specify the
		/// suffix.  Instead it uses an internal list based on the type of queue parameter.
		/// </summary>
		public bool CreateQueue(string machine, string name, Type[] messageTypes, bool purge, out enumReturn queueError)
		{
			string aFullName = String.Empty;
			bool aFound = false;

			try {

				queueError = enumReturn.NoError;

				// First see if the queue exists
				aFullName = String.Format(@"{0}\Private$\{1}-{2}", machine, name, Suffix);
				if (MessageQueue.Exists(aFullName) == true) {
					aFound = true;
				} 
				else {
					// Attempt to create new queue
					try {
						MessageQueue.Create(aFullName, Transactional);
						aFound = true;
					}
					catch (ThreadAbortException e) {
						throw e;
					}
					catch (System.SystemException e) {
						if (mSessionID != NO_SESSION) {
							if (mQueue != null) {
								mLog.AddValue("Queue", mQueue.Path, out mLogRet);
							}
							mLog.AddValue("location", "CreateQueue", out mLogRet);
							mLog.LogDebug(e, out mLogRet);
						}
						queueError = enumReturn.CreateFailed;
						aFound = false;
					}
				}

				// Did it get created or did it already exist?
				if (aFound) {
					mQueue = new MessageQueue(aFullName);

					// Change permission so everyone can access this queue
					mQueue.SetPermissions("Everyone", MessageQueueAccessRights.FullControl, AccessControlEntryType.Allow);

					// By default only non-system properties are in the filter... But we need CorrelationId for callbacks...
					mQueue.MessageReadPropertyFilter.SetDefaults();
					mQueue.MessageReadPropertyFilter.CorrelationId = true;

					// Purge all messages in the queue if needed
					if (purge) {
						mQueue.Purge();
					}

					// Set up queue properties to use binary encoding of messages on the queue
					mQueue.Formatter = new BinaryMessageFormatter();

					// Set up the asynchronous methods
					mQueue.PeekCompleted += new PeekCompletedEventHandler(AsyncPeekHandler);

					// This queue is now opened and running
					QueueState = enumQueueState.Running;
				}
			}
			catch (ThreadAbortException e) {
				throw e;
			}
			catch (System.SystemException e) {
				if (mSessionID != NO_SESSION) {
					if (mQueue != null) {
						mLog.AddValue("Queue", mQueue.Path, out mLogRet);
					}
					mLog.AddValue("location", "CreateQueue", out mLogRet);
					mLog.LogDebug(e, out mLogRet);
				}
				QueueState = enumQueueState.Unknown;
				queueError = enumReturn.CreateFailed;
				aFound = false;
			}
			return aFound;
		}

		/// <summary>
		/// This method closes a previously created/opened queue.
		/// </summary>
		/// <param name="queueError"></param>
		/// <returns></returns>
		public bool CloseQueue(out enumReturn queueError)
		{
			bool aClosed = false;

			try {
				if (mQueue != null) {
					mQueue.Close();
				}
				QueueState = enumQueueState.Unknown;
				queueError = enumReturn.NoError;
				aClosed = true;
			}
			catch (ThreadAbortException e) {
				throw e;
			}
			catch (MessageQueueException e) {
				queueError = enumReturn.Unknown;
				if (mSessionID != NO_SESSION) {
					if (mQueue != null) {
						mLog.AddValue("Queue", mQueue.Path, out mLogRet);
					}
					mLog.AddValue("location", "CloseQueue", out mLogRet);
					mLog.LogDebug(e, out mLogRet);
				}
				aClosed = false;
			}
			catch (Exception e) {
				if (mSessionID != NO_SESSION) {
					if (mQueue != null) {
						mLog.AddValue("Queue", mQueue.Path, out mLogRet);
					}
					mLog.AddValue("location", "CloseQueue", out mLogRet);
					mLog.LogDebug(e, out mLogRet);
				}
				queueError = enumReturn.Unknown;
				aClosed = false;
			}
			return aClosed;
		}

		/// <summary>
		/// This method deletes the queue that has been opened by this class.  The queue will need
		/// to be created/opened again to reuse the queue object.
		/// </summary>
		/// <param name="queueError"></param>
		/// <returns></returns>
		public bool DeleteQueue(out enumReturn queueError)
		{
			bool aDeleted = false;
			
			try {
				CloseQueue(out queueError);
				aDeleted = DeleteQueue(mQueue.Path, out queueError);
			}
			catch (ThreadAbortException e) {
				throw e;
			}
			catch (Exception e) {
				if (mSessionID != NO_SESSION) {
					if (mQueue != null) {
						mLog.AddValue("Queue", mQueue.Path, out mLogRet);
					}
					mLog.AddValue("location", "DeleteQueue", out mLogRet);
					mLog.LogDebug(e, out mLogRet);
				}
				queueError = enumReturn.Unknown;
				aDeleted = false;
			}

			return aDeleted;
		}

		/// <summary>
		/// This method deletes a specific queue.
		/// </summary>
		/// <param name="queuePath"></param>
		/// <param name="queueError"></param>
		/// <returns></returns>
		public bool DeleteQueue(string queuePath, out enumReturn queueError)
		{
			bool aDeleted = false;
			
			try {
				if ((mQueue != null) && (queuePath == mQueue.Path)) {
					CloseQueue(out queueError);
				}
				MessageQueue.Delete(queuePath);
				if ((mQueue != null) && (queuePath == mQueue.Path)) {
					QueueState = enumQueueState.Deleted;
				}
				queueError = enumReturn.NoError;
				aDeleted = true;
			}
			catch (ThreadAbortException e) {
				throw e;	
			}
			catch (MessageQueueException e) {
				if (mSessionID != NO_SESSION) {
					if (mQueue != null) {
						mLog.AddValue("Queue", mQueue.Path, out mLogRet);
					}
					mLog.AddValue("location", "DeleteQueue", out mLogRet);
					mLog.LogDebug(e, out mLogRet);
				}
				queueError = enumReturn.DeleteFailed;
				aDeleted = false;
			}
			catch (System.SystemException e) {
				if (mSessionID != NO_SESSION) {
					if (mQueue != null) {
						mLog.AddValue("Queue", mQueue.Path, out mLogRet);
					}
					mLog.AddValue("location", "DeleteQueue", out mLogRet);
					mLog.LogDebug(e, out mLogRet);
				}
				queueError = enumReturn.DeleteFailed;
				aDeleted = false;
			}

			return aDeleted;
		}

		/// <summary>
		/// This method is used to remove all messages from a queue.
		/// </summary>
		/// <param name="queueError"></param>
		/// <returns></returns>
		public bool PurgeQueue(out enumReturn queueError)
		{
			bool aSucceed = false;

			try {
				mQueue.Purge();
				queueError = enumReturn.NoError;
				aSucceed = true;
			}
			catch (ThreadAbortException e) {
				throw e;
			}
			catch (MessageQueueException e) {
				queueError = enumReturn.Unknown;
				if (mSessionID != NO_SESSION) {
					if (mQueue != null) {
						mLog.AddValue("Queue", mQueue.Path, out mLogRet);
					}
					mLog.AddValue("location", "PurgeQueue", out mLogRet);
					mLog.LogDebug(e, out mLogRet);
				}
				aSucceed = false;
			}
			catch (Exception e) {
				if (mSessionID != NO_SESSION) {
					if (mQueue != null) {
						mLog.AddValue("Queue", mQueue.Path, out mLogRet);
					}
					mLog.AddValue("location", "PurgeQueue", out mLogRet);
					mLog.LogDebug(e, out mLogRet);
				}
				queueError = enumReturn.Unknown;
				aSucceed = false;
			}

			return aSucceed;
		}
		#endregion

		#region "Message related methods"

		/// <summary>
		/// This is the actual method that performs all the work of reading a message off
		/// the queue.  There are 2 primary modes for reading from the queue.  One is using 
		/// a callback method provided by the class that called this method.  The other
		/// use is to just read the top message off the queue.
		/// </summary>
		/// <param name="messageBody"></param>
		/// <param name="queueError"></param>
		/// <returns></returns>
		public bool ReadFromQueue(out object messageBody, out enumReturn queueError)
		{
			return ReadFromQueue(null, null, out messageBody, out queueError);
		}

		/// <summary>
		/// Read a specific message based on the messageId.
		/// </summary>
		/// <param name="expectedId"></param>
		/// <param name="messageBody"></param>
		/// <param name="queueError"></param>
		/// <returns></returns>
		public bool ReadFromQueue(string expectedId, out object messageBody, out enumReturn queueError)
		{
			return ReadFromQueue(null, expectedId, out messageBody, out queueError);
		}

		/// <summary>
		/// This version of the ReadFromQueue class uses the passed delegate.  In this mode, the ixmevio
		/// reads a message off the top of the queue and then passes the message to the class that called
		/// it.  It is then up to the calling class to look at the message and decide what to do with the
		/// message.
		/// </summary>
		/// <param name="processMessage"></param>
		/// <param name="queueError"></param>
		/// <returns></returns>
		public bool ReadFromQueue(ProcessMessage processMessage, out enumReturn queueError)
		{
			object aMessageBody = null;

			return ReadFromQueue(processMessage, null, out aMessageBody, out queueError);
		}

		/// <summary>
		/// Read a specific message by matching the messageId with the argument in expectedId.
		/// </summary>
		/// <param name="processMessage"></param>
		/// <param name="expectedId"></param>
		/// <param name="queueError"></param>
		/// <returns></returns>
		public bool ReadFromQueue(ProcessMessage processMessage, string expectedId, out enumReturn queueError)
		{
			object aMessageBody = null;

			return ReadFromQueue(processMessage, expectedId, out aMessageBody, out queueError);
		}

		/// <summary>
		/// This is the actual method that performs all the work of reading a message off the queue.  There
		/// are 2 primary modes for reading from the queue.  One is using a callback method provided by
		/// the class that called this method.  The other user is to just read the top message off the queue.
		/// </summary>
		/// <param name="processMessage"></param>
		/// <param name="expectedId"></param>
		/// <param name="messageBody"></param>
		/// <param name="queueError"></param>
		/// <returns></returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		private bool ReadFromQueue(ProcessMessage processMessage, string expectedId, out object messageBody, out enumReturn queueError)
		{
			MessageQueueTransaction aTrans = null;
			enumQueueAction aActionReturned;

			messageBody = null;
			queueError = enumReturn.NoError;

			try {
				mMessage = null;
				// Check if queue is running
				if (QueueState == enumQueueState.Running) {

					if (Transactional) {
						// If queue is transactional, create a new transaction
						aTrans = new MessageQueueTransaction();

						// This recovers a queue that crashed in the midst of being transferred
						if (aTrans.Status == MessageQueueTransactionStatus.Pending) {
							aTrans.Abort();
						}
						aTrans.Begin();				// Start transaction
						mMessage = mQueue.Receive(QueueTimeOut, aTrans);
					}
					else {
						// We are reading from an non-transactional queue
						mMessage = mQueue.Receive(QueueTimeOut);
					}

					// We need to set the Formatter back to Binary
					mMessage.Formatter = new BinaryMessageFormatter();

					// Get the message
					if (((expectedId == String.Empty) || (expectedId == null)) || (expectedId == mMessage.CorrelationId.ToString())) {
						// Return the message
						messageBody = mMessage.Body;

						// Execute the callback...
						if (processMessage != null) {
							processMessage(mMessage.Body, out aActionReturned);
						}
						else {
							aActionReturned = enumQueueAction.RemoveFromQueue;
						}
					}
					else {
						aActionReturned = enumQueueAction.LeaveOnQueue;
						queueError = enumReturn.WrongId;
					}

					// Determine what to do with the message based on what the callback returned...
					switch (aActionReturned) {
						case enumQueueAction.RemoveFromQueue:
							if (Transactional) {
								aTrans.Commit();
							}
							break;
						case enumQueueAction.LeaveOnQueue:
							if (Transactional) {
								aTrans.Abort();
							}
							else {
								mQueue.Send(mMessage);
							}
							break;
						case enumQueueAction.ResubmitToQueue:
							if (Transactional) {
								mQueue.Send(mMessage, aTrans);
								aTrans.Commit();
							}
							else {
								mQueue.Send(mMessage);
							}
							break;
					}
				}
				else {
					queueError = enumReturn.QueueNotOpen;
				}
			}
			catch (ThreadAbortException e) {
				throw e;
			}
			catch (MessageQueueException e) {
				if (Transactional && (aTrans.Status == MessageQueueTransactionStatus.Pending)) {
					aTrans.Abort();
				}
				if (e.MessageQueueErrorCode == MessageQueueErrorCode.TransactionUsage) {
					queueError = enumReturn.TransactionFailed;
					if (mSessionID != NO_SESSION) {
						if (mQueue != null) {
							mLog.AddValue("Queue", mQueue.Path, out mLogRet);
						}
						mLog.AddValue("Error:", "Queue is not transactional.", out mLogRet);
						mLog.AddValue("location", "ReadFromQueue", out mLogRet);
						mLog.LogDebug(e, out mLogRet);
					}
				}
				else if (e.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout) {
					queueError = enumReturn.NoMessage;
				}
				else {
					queueError = enumReturn.Unknown;
					if (mSessionID != NO_SESSION) {
						if (mQueue != null) {
							mLog.AddValue("Queue", mQueue.Path, out mLogRet);
						}
						mLog.AddValue("location", "ReadFromQueue", out mLogRet);
						mLog.LogDebug(e, out mLogRet);
					}
				}
			}
			catch (System.Exception e) {
				if (Transactional && (aTrans.Status == MessageQueueTransactionStatus.Pending)) {
					aTrans.Abort();
				}
				if (mSessionID != NO_SESSION) {
					if (mQueue != null) {
						mLog.AddValue("Queue", mQueue.Path, out mLogRet);
					}
					mLog.AddValue("location", "ReadFromQueue", out mLogRet);
					mLog.LogDebug(e, out mLogRet);
				}
				queueError = enumReturn.Unknown;
			}
			finally {
				if (aTrans != null) {
					aTrans.Dispose();
					aTrans = null;
				}
				if (mMessage != null) {
					mMessage.Dispose();
				}
			}

			if (queueError == enumReturn.NoError) {
				return true;
			}
			else {
				return false;
			}
		}

		/// <summary>
		/// This is the asynchronous version of reading from a queue.  In this method you specify 
		/// the willingness to wait a while for a message to appear.  Once the message arrives, 
		/// the ixmevio invokes the specified delegate to process the message.
		/// </summary>
		/// <param name="processMessage"></param>
		/// <param name="waitTime"></param>
		/// <returns></returns>
		public bool ReadFromQueueAsync(ProcessMessage processMessage, TimeSpan waitTime)
		{
			return ReadFromQueueAsync(processMessage, null, waitTime);
		}

		/// <summary>
		/// Read a message that has a specific messageId that matches the expeectedId argument from the queue
		/// asynchronously.
		/// </summary>
		/// <param name="processMessage"></param>
		/// <param name="expectedId"></param>
		/// <param name="waitTime"></param>
		/// <returns></returns>
		public bool ReadFromQueueAsync(ProcessMessage processMessage, string expectedId, TimeSpan waitTime)
		{
			bool aAck = false;
			AsyncStateInfo aAsyncInfo = null;

			try {

				aAsyncInfo = new AsyncStateInfo();
				aAsyncInfo.MessageDelegate = processMessage;
				aAsyncInfo.ExpectedId = expectedId;
				aAsyncInfo.WaitTime = waitTime;

				mQueue.BeginPeek(aAsyncInfo.WaitTime, aAsyncInfo);
				aAck = true;
			}
			catch (ThreadAbortException e) {
				throw e;
			}
			catch {
				aAck = false;
			}

			return aAck;
		}

		/// <summary>
		/// This method simply submits the message to the specified queue.  This method is used
		/// only by processes that do not need to be notified when an answer is ready.
		/// </summary>
		/// <param name="messageBody"></param>
		/// <param name="queueError"></param>
		/// <returns></returns>
		public bool SubmitToQueue(object messageBody, out enumReturn queueError)
		{
			string aMessageId = String.Empty;
			return SubmitToQueue(messageBody, null, out aMessageId, out queueError);
		}

		/// <summary>
		/// This method is used to submit request to a queue.  If a response queue is given, it is
		/// attached to the message so that the receiver can send its answer back.  The id of the
		/// sent message is returned in messageId.
		/// </summary>
		/// <param name="messageBody"></param>
		/// <param name="responseQueue"></param>
		/// <param name="messageId"></param>
		/// <param name="queueError"></param>
		/// <returns></returns>
		public bool SubmitToQueue(object messageBody, QueueMain responseQueue, out string messageId, out enumReturn queueError)
		{
			MessageQueueTransaction aTrans = null;
			Message aMessage = null;
			messageId = String.Empty;
			bool aSuccess = false;

			try {
				// Create a new message and set the message properties
				aMessage = new Message();

				// Options for response queue
				if (responseQueue != null) {
					 aMessage.ResponseQueue = responseQueue.QueueHandle;
				}
				else {
					aMessage.ResponseQueue = null;
				}

				aMessage.Formatter = new BinaryMessageFormatter();
				aMessage.Body = messageBody;

				// Send the message
				if (Transactional) {						// Determine who we will send a transactional or non transactional message to the queue
					// Send a transactional messsage
					aTrans = new MessageQueueTransaction();
					aTrans.Begin();
					mQueue.Send(aMessage, aTrans);
					aTrans.Commit();
					messageId = aMessage.Id.ToString();
				}
				else {
					// Send a non-transactional message
					mQueue.Send(aMessage);
					messageId = aMessage.Id.ToString();
				}
				queueError = enumReturn.NoError;
				aSuccess = true;
			}
			catch (ThreadAbortException e) {
				throw e;
			}
			catch (MessageQueueException e) {
				if (e.MessageQueueErrorCode == MessageQueueErrorCode.TransactionUsage) {
					queueError = enumReturn.TransactionFailed;
				}
				else if (e.MessageQueueErrorCode == MessageQueueErrorCode.QueueNotFound) {
					queueError = enumReturn.QueueNotFound;
				}
				else {
					queueError = enumReturn.Unknown;
				}
				aSuccess = false;
			}
			catch (System.SystemException e) {
				if (mSessionID != NO_SESSION) {
					if (mQueue != null) {
						mLog.AddValue("Queue", mQueue.Path, out mLogRet);
					}
					mLog.AddValue("location", "SubmitToQueue", out mLogRet);
					mLog.LogDebug(e, out mLogRet);
				}
				queueError = enumReturn.Unknown;
				aSuccess = false;
			}
			finally {
				if (aTrans != null) {
					aTrans.Dispose();
					aTrans = null;
				}
				if (aMessage != null) {
					aMessage.Body = null;
					aMessage.Dispose();
					aMessage = null;
				}
			}
			return aSuccess;
		}
		
		/// <summary>
		/// This method is invoked by request queue processes that need to send a message to a response
		/// queue.  This can only be done if the request queue has specified a response queue.  Otherwise
		/// the request is considered to have failed.
		/// </summary>
		/// <param name="messageBody"></param>
		/// <param name="queueError"></param>
		/// <returns></returns>
		public bool SendResponse(object messageBody, out enumReturn queueError)
		{
			MessageQueue aResponseQueue = null;
			Message aMessage = null;
			bool aSent = false;

			try {
				aMessage = new Message();
				queueError = enumReturn.NoError;

				if (mMessage.ResponseQueue != null) {
					aResponseQueue = mMessage.ResponseQueue;

					// Set up the message just like in SubmitMessage
					aMessage.Formatter = new BinaryMessageFormatter();
					aMessage.Body = messageBody;
					aMessage.CorrelationId = mMessage.Id;

					aResponseQueue.Send(aMessage);

					queueError = enumReturn.NoError;
					aSent = true;
				}
				else {
					queueError = enumReturn.QueueNotFound;
					aSent = false;
				}
			}
			catch (ThreadAbortException e) {
				throw e;
			}
			catch (MessageQueueException e) {
				if (e.MessageQueueErrorCode == MessageQueueErrorCode.TransactionUsage) {
					queueError = enumReturn.TransactionFailed;
				}
				else if (e.MessageQueueErrorCode == MessageQueueErrorCode.QueueNotFound) {
					queueError = enumReturn.QueueNotFound;
				}
				else {
					queueError = enumReturn.Unknown;
				}
				aSent = false;
			}
			catch (System.SystemException e) {
				if (mSessionID != NO_SESSION) {
					if (mQueue != null) {
						mLog.AddValue("Queue", mQueue.Path, out mLogRet);
					}
					mLog.AddValue("location", "SendResponse", out mLogRet);
					mLog.LogDebug(e, out mLogRet);
				}
				queueError = enumReturn.Unknown;
				aSent = false;
			}
			finally {
				if (aMessage != null) {
					aMessage.Body = null;
					aMessage.Dispose();
					aMessage = null;
				}
				if (aResponseQueue != null) {
					aResponseQueue.Dispose();
					aResponseQueue = null;
				}
			}
			return aSent;
		}
		#endregion

		#region "Asynchronous Queue methods"

		private void AsyncPeekHandler(object source, PeekCompletedEventArgs asyncResult)
		{
			MessageQueue aQueue = null;
			object aMessageBody = null;
			AsyncStateInfo aState = null;
			enumReturn aError;

			try {
				aState = (AsyncStateInfo) asyncResult.AsyncResult.AsyncState;
				aQueue = (MessageQueue) source;
				
				// Get the message and process it...
				aQueue.EndPeek(asyncResult.AsyncResult);
				ReadFromQueue((ProcessMessage) aState.MessageDelegate, aState.ExpectedId, out aMessageBody, out aError);
				
			}
			catch (ThreadAbortException e) {
				throw e;
			}
			catch (MessageQueueException e) {
				if (e.MessageQueueErrorCode != MessageQueueErrorCode.IOTimeout) {
					if ((e.Message != null) && (mLog != null)) {
						try {
							if (mQueue != null) {
								mLog.AddValue("Queue", mQueue.Path, out mLogRet);
							}
							mLog.AddValue("location", "AsyncPeekHandler", out mLogRet);
							mLog.LogDebug(e, out mLogRet);
						}
						catch {
						}
					}
				}
			}
			catch (System.Exception e) {
				if (mSessionID != NO_SESSION) {
					if (mQueue != null) {
						mLog.AddValue("Queue", mQueue.Path, out mLogRet);
					}
					mLog.AddValue("location", "AsyncPeekHandler", out mLogRet);
					mLog.LogDebug(e, out mLogRet);
				}
			}
			finally {
				if (QueueState == enumQueueState.Running) {
					aQueue.BeginPeek(aState.WaitTime, aState);
				}
			}
		}
		#endregion

		#region "Enumerations and Delegates"

		public enum enumQueueMode
		{
			Input = 1,
			Output = 2
		}

		public enum enumQueueType
		{
			Custom = 1,
			Command,
			Request,
			Response
		}

		public enum enumQueueState
		{
			Unknown = 0,
			Running,
			Paused,
			Deleted
		}

		public enum enumQueueAction
		{
			RemoveFromQueue = 1,
			LeaveOnQueue,
			ResubmitToQueue
		}

		public enum enumReturn
		{
			NoError = 0,
			CreateFailed,
			DeleteFailed,
			TransactionFailed,
			QueueNotFound,
			QueueNotOpen,
			NoMessage,
			WrongId,
			NoResponseQueue,
			Unknown
		}

		public delegate bool ProcessMessage(object messageBody, out enumQueueAction messageAction);

		#endregion
	}

	internal class AsyncStateInfo
	{
		public object MessageDelegate;
		public string ExpectedId;
		public TimeSpan WaitTime;
	}
}
