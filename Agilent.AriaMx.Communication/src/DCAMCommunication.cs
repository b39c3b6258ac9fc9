using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Agilent.AriaMx.Util;
using NamedPipe.Communication;
using NamedPipe;
using Agilent.AriaMx.Configuration;
using System.Windows;

namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Class to interact with the RealTimeMsgService.exe 
    /// - This will be the real time communicator with DCAM camera software.
    /// - After communication with fluorescent data of the camera, 
    ///   it will deliver the data to the Data Manager 
    /// </summary>
    /// 
    public class DCAMCommunication
    {
        #region Member Variables

        const string MXPRO_PIPE_NAME = "FromMxProPipe";
        const string DCAM_PIPE_NAME = "FromDCAMPipe";
        const string MXPRO_PIPE_URI = "net.pipe://localhost/FluorescentCameraPipe_MXPro";
        const string DCAM_PIPE_URI = "net.pipe://localhost/FluorescentCameraPipe_DCAM";

        /// <summary>
        /// Only packets whose first byte equals this ID are raised as fluorescent data; other IDs
        /// are logged and dropped.
        /// </summary>
        const byte EXPERIMENT_DATA_PACKET = 51;
        const byte END_OF_PLATEAU = 50;

        private static DCAMCommunication dcamCommObj;
        private string logFilePath;
        /// <summary>
        /// Outgoing messages wait here so callers never block on the pipe; enqueue, dequeue and
        /// clear lock on the queue itself so they can run from different threads.
        /// </summary>
        private Queue<byte[]> dataQueues;
        private NamedPipeSender namedPipeSender;
        private NamedPipeReceiver namedPipeReceiver;
        private bool bLogEvent;
        private BackgroundWorker backgroundWorker1;

        public byte[] ForwardData { get; set; }
        public byte[] UpdatedData { get; set; }

        public bool LogEvent
        {
            get { return bLogEvent; }
            set { bLogEvent = value; }
        }

        #endregion Member Variables

        #region Events
        public event EventHandler<FluorescentDataReceiveEventArgs> FluorescentDataReceived;

        protected virtual void OnReceiveFluorescentData(FluorescentDataReceiveEventArgs e)
        {
            if (FluorescentDataReceived != null)
            {
                // Each handler is invoked separately on the thread pool, so handlers run
                // concurrently and share the same event args instance.
                Delegate[] delegates = FluorescentDataReceived.GetInvocationList();
                EventHandler<FluorescentDataReceiveEventArgs> singleDelegate;

                foreach (var eventObj in delegates)
                {
                    singleDelegate = (EventHandler<FluorescentDataReceiveEventArgs>)eventObj;
                    // BeginInvoke on a delegate relies on asynchronous delegate support in .NET
                    // Framework.
                    singleDelegate.BeginInvoke(null, e, EndAsyncEvent, null);
                }
            }
        }

        /// <summary>
        /// EndInvoke is required to complete each asynchronous call; exceptions from handlers
        /// surface here and are discarded.
        /// </summary>
        void EndAsyncEvent(IAsyncResult iar)
        {
            var ar = (System.Runtime.Remoting.Messaging.AsyncResult)iar;
            var invokedMethod = (EventHandler<FluorescentDataReceiveEventArgs>)ar.AsyncDelegate;

            try
            {
                invokedMethod.EndInvoke(iar);
            }
            catch
            {
                // nothing
            }
        }
        #endregion

        #region BackGround Worker

        /// <summary>
        /// Each worker run sends exactly one queued message; the completion handler restarts the
        /// worker while the queue is non-empty.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // Dequeue throws on an empty queue, which would happen if ClearMessageQueue runs after
            // the worker was started.
            byte[] message;
            lock (dataQueues) { message = dataQueues.Dequeue(); }

            SendMessage(message);
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // After an error the chain stops, so remaining queued messages stay until the next
            // SendMessageToReceiver call restarts the worker.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "DCAM Communication Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Logger.Log(e.Error);
                return;
            }

            if (dataQueues.Count > 0)
            {
                // Restarting from the completion handler drains the queue one message per run,
                // preserving FIFO order.
                backgroundWorker1.RunWorkerAsync();
            }
        }

        #endregion BackGround Worker

        private DCAMCommunication(bool LogEvent)
        {
            bLogEvent = LogEvent;
                        
            dataQueues = new Queue<byte[]>();


            // With no configured setting, the default directory is used.
            logFilePath = AriaMxConfigurationManager.Current.GetAppSetting("LogFilePath") ?? "C:\\LogFiles";
            // Appends a separator unless a backslash is found past position zero; for example,
            // "C:\LogFiles" already contains one at index 2, so nothing is added and the file name
            // is joined straight onto "LogFiles".
            if (logFilePath.LastIndexOf(@"\", (logFilePath.Length - 1)) <= 0) logFilePath += "\\";
            logFilePath += "DCAMEventLog.txt";

            // 1. Open Pipe to send communication to real time message service
            backgroundWorker1 = new BackgroundWorker();
            backgroundWorker1.WorkerSupportsCancellation = true;
            backgroundWorker1.DoWork += new DoWorkEventHandler(backgroundWorker1_DoWork);
            backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);

            namedPipeSender = new NamedPipeSender(MXPRO_PIPE_NAME, MXPRO_PIPE_URI);

            // 2. Start Network Communication to DCAM software
            namedPipeReceiver = new NamedPipeReceiver(DCAM_PIPE_NAME, DCAM_PIPE_URI);
            // The handler must be attached before the service starts, or early packets would have
            // no receiver.
            namedPipeReceiver.Data += new NamedPipeService.ReceiveData(DataBeingRecieved);

            // A failed start only shows a message box; the instance is still created and returned.
            if (!namedPipeReceiver.StartService())
            {
                MessageBox.Show(namedPipeReceiver.error.Message);
            }
        }

        #region STATIC PROPERTIES
        /// <summary>
        /// Lazily creates a single shared instance; only the first caller's LogEvent value takes
        /// effect. The null check has no lock, so concurrent first calls could create two
        /// instances.
        /// </summary>
        public static DCAMCommunication GetDCAMCommObj(bool LogEvent)
        {
            if (dcamCommObj == null)
            {
                dcamCommObj = new DCAMCommunication(LogEvent);
            }
            return dcamCommObj;
        }
        #endregion

        #region CLASS METHODS
        /// <summary>
        /// Detaches the handler before stopping so no data arrives on a half-disposed receiver. The
        /// singleton field is not cleared, so GetDCAMCommObj keeps returning this disposed object.
        /// </summary>
        public void Dispose()
        {
            // 1. Close Netowrk Communication
            if (namedPipeReceiver != null)
            {
                namedPipeReceiver.Data -= DataBeingRecieved;
                namedPipeReceiver.StopService();
                namedPipeReceiver.Dispose();
                namedPipeReceiver = null;
            }
            
            // 2. Close Pipe
            if (namedPipeSender != null)
            {
                namedPipeSender = null;
            }

            if (backgroundWorker1 != null)
            {
                backgroundWorker1.DoWork -= backgroundWorker1_DoWork;
                backgroundWorker1.RunWorkerCompleted -= backgroundWorker1_RunWorkerCompleted;
                backgroundWorker1.Dispose();
                backgroundWorker1 = null;
            }
        }        

        /// <summary>
        /// Clears all messages in the queue
        /// </summary>
        public void ClearMessageQueue()
        {
            lock (dataQueues) { dataQueues.Clear(); }
        }

        /// <summary>
        /// Formwards post data to DCAM
        /// </summary>
        /// <param name="message">Post data to forward</param>
        public void SendMessageToReceiver(byte[] message)
        {
            // try to enqueue - this allows the worker 
            // to be asynchronous from this method's calling objects            
            if (bLogEvent)
            {
                string logString = "";
                // For experiment packets, bytes 23 and 24 are logged as segment and cycle, so
                // these messages must be at least 25 bytes long.
                if (message[0] == EXPERIMENT_DATA_PACKET) logString = string.Format("SendMessageToReceiver : ID {0} - Segment {1}, Cycle {2}", message[0], message[23], message[24]);
                else logString = string.Format("SendMessageToReceiver : ID {0}", message[0]);
                Logger.LogToFile(logString);
            }

            lock (dataQueues) { dataQueues.Enqueue(message); }

            // if the worker's busy then the message will go out on the next iteration
            // otherwise, the worker is started and dequeues the message in backgroundWorker1_DoWork
            if (!backgroundWorker1.IsBusy)
            {
                backgroundWorker1.RunWorkerAsync();
            }
        }

        /// <summary>
        ///  Send post data through the outgoing named pipe
        /// </summary>
        /// <param name="dataToSend">Post data to send</param>
        /// <returns>
        ///  true: succeed to send message
        ///  false: fail to send message
        /// </returns>
        private bool SendMessage(byte[] dataToSend)
        {
            string logString = "";

            try
            {
                namedPipeSender.SendMessage(dataToSend, MXPRO_PIPE_NAME);

                if (bLogEvent)
                {
                    logString = string.Format("Send Message {0} - size {1}", dataToSend[0], dataToSend.Length);
                    Logger.LogToFile(logString);
                }

                return true;
            }
            catch (Exception exMessage)
            {
                Logger.Log(exMessage);
                return false;
            }
        }
        
        /// <summary>
        /// Action method executed when the singleton receives fluorescent image data from the DCAM camera extension software
        /// Converts the input paramter into a FluorescentDataPoint
        /// </summary>
        /// <param name="data"></param>
        private void DataBeingRecieved(byte[] data)
        {
            try
            {
                if (bLogEvent)
                {
                    string logString = string.Format("DataBeingReceived : {0} - Size = {1}", data[0], data.Length);
                    Logger.LogToFile(logString);
                }

                if (data[0] == EXPERIMENT_DATA_PACKET)
                {
                    FluorescentDataReceiveEventArgs e = new FluorescentDataReceiveEventArgs(data);
                    OnReceiveFluorescentData(e);                      
                }
            }
            catch (Exception ex)
            {
                string logString = string.Format("DataReceivedFromDCAM : {0}", ex.ToString());
                Logger.Log(logString);
            }
        }
        #endregion

    }

}
