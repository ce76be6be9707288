/*
 * Connection sits between internal clients and an external device reached through a low-level
 * protocol, and runs one message loop between them. Client records (sendRecord), records from the
 * device (processReceivedRecord), low-level status reports (reportRecordStatus) and timer events
 * (onTimer) are all put into incomingMessages, and ConnectionThread handles them one at a time
 * through processMessage. Records leaving for the device are turned into RecordBatch entries by
 * writeRecord and queued in sendQueue. The low-level sender waits on sendQueueFlag, then takes the
 * head record with getRecordToSend, while updateSendQFlag decides when that flag may be raised. At
 * most one wait per side is tracked, in currentInternTimer and currentExternTimer; poll timers
 * cycle through pollRecords and are not kept in either slot. The high-level and low-level
 * protocols must be set before startConnection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using de.selvovio.aurelio.core.connectivity.function;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.util;
using de.selvovio.compatibility.collections;
using log4net;

namespace de.selvovio.aurelio.core.connectivity
{
  public class Connection : BaseConnection, TimerServiceListener<Record>, LowLevelHandler, Messenger
  {
    /// <summary>
    /// Indexed with the integer value of a RecordStatus when logging, so the order of these strings
    /// must follow that enum's values.
    /// </summary>
    private static readonly string[] RecordStatusString =
      new string[] {"accept-failed", "not-supported", "send-successful", "send-failed", "too-late"};

    /// <summary>
    /// Given by getRecordToSend to the batch at the head of sendQueue, marking it as the batch now
    /// being handed to the low level.
    /// </summary>
    private static readonly int PRIORITY_CURRENT_BATCH = Message.PRIORITY_HIGHEST;
    /// <summary>
    /// Used for accepts, replies, empty replies to extern and the startup record; updateSendQFlag
    /// raises the send flag for a head batch with this priority even while a timer is waiting.
    /// </summary>
    private static readonly int PRIORITY_FIRST_RECORD = Message.PRIORITY_HIGHEST - 1;
    /// <summary>
    /// Field names in record fields that carry the sender and receiver ids; SENDERID is also the
    /// log4net MDC key set by the connection thread.
    /// </summary>
    private const string SENDERID = "senderid";
    private const string RECEIVERID = "receiverid";

    /// <summary>
    /// Timer kinds: processTimerEvent branches on a timer's kind string. TIMER_NONE is only what
    /// getTimerType returns for an empty slot and is never given to a real timer.
    /// </summary>
    protected const string TIMER_NONE = "none";
    protected const string TIMER_POLL = "poll";
    protected const string TIMER_WAITING_FOR_ACCEPT_FROM_EXTERN = "waiting for accept from extern";
    protected const string TIMER_WAITING_FOR_ANSWER_FROM_EXTERN = "waiting for answer from extern";
    public const string TIMER_WAITING_FOR_ENDBATCH_FROM_EXTERN = "waiting for endBatch from extern";
    public const string TIMER_WAITING_FOR_ANSWER_FROM_INTERN = "waiting for answer from intern";

    private static readonly ILog logger = LogManager.GetLogger(typeof(Connection));
    /// <summary>
    /// Read once when the class loads, so changing the log level later does not affect the debug
    /// guards that use this flag.
    /// </summary>
    private static readonly bool debugEnabled = logger.IsDebugEnabled; 

    private HighLevelProtocol highLevel;
    private LowLevelProtocol lowLevelProtocol;
    private TimerService<Record> timerService;
    /// <summary>
    /// Batches waiting for the low-level sender, ordered by RecordBatch priority; a batch stays
    /// here until a status report or an error removes it.
    /// </summary>
    private readonly PriorityBlockingQueue<RecordBatch> sendQueue = new PriorityBlockingQueue<RecordBatch>(10, new RecordBatch.PriorityComparator());
    /// <summary>
    /// Signals the low-level sender that a record may be taken; also used as the lock around flag
    /// updates and queue changes.
    /// </summary>
    private readonly WaitableFlag sendQueueFlag = new WaitableFlag();

    /// <summary>
    /// Pending wait for the internal side, only ever an answer to a query received from extern;
    /// null when nothing is awaited.
    /// </summary>
    private Timer<Record> currentInternTimer;
    /// <summary>
    /// Pending wait for the external side: an accept, an answer to a query, or the end of a batch;
    /// null when nothing is awaited.
    /// </summary>
    private Timer<Record> currentExternTimer;
    /// <summary>
    /// Filled from the high-level protocol in setHighLevelProtocol; null or empty disables polling.
    /// </summary>
    private IList<Record> pollRecords;
    private ConnectionThread connectionThread;

    /// <summary>
    /// Single inbox for all events; only the connection thread takes from it, so the handlers below
    /// never run concurrently with each other.
    /// </summary>
    protected readonly PriorityBlockingQueue<Message> incomingMessages = new PriorityBlockingQueue<Message>(10, new Message.PriorityComparator());

    /// <summary>
    /// Ids learnt from received records; writeRecord puts currentSenderID into an outgoing
    /// receiverid field and currentReceiverID into senderid.
    /// </summary>
    private string currentSenderID = "";
    private string currentReceiverID = "";

    public Connection()
    {
      // Registers the count and size script functions in the inherited scope.
      scope.setValue("count", new FunctionCount(), null);
      scope.setValue("size", new FunctionSize(), null);
    }

    /// <summary>
    /// Called on the client's thread; it only queues the record so that all processing happens on
    /// the connection thread.
    /// </summary>
    public override void sendRecord(Record record)
    {
      if (debugEnabled)
        logger.Debug("received a record from client: " + record.getName() + ", key: " + record.getKey());

      // ERROR still counts as usable; only other states fail the record at once.
      if (status == ConnectionStatus.CONNECTED || status == ConnectionStatus.ERROR)
      {
        incomingMessages.Add(new MessageRecordToSend(record));
      }
      else
      {
        // Queries also get an empty reply, so a client waiting for an answer is not left blocked.
        sendStatusMessageToIntern(record, RecordStatus.SEND_FAILED);

        if (record.isQuery())
          sendEmptyReplyToIntern(record);
      }
    }

    /// <summary>
    /// Handles exactly one queued message per call; ConnectionThread calls it repeatedly until
    /// stopped.
    /// </summary>
    protected void processMessage()
    {
      Message message = null;

      try
      {
        // wait 3 times the reply Timeout for something to arrive
        message = incomingMessages.poll(replyTimeout * 3);
      }
      catch (ThreadInterruptedException)
      {
      }

      // if nothing has arrived, return immediately
      if (message == null)
      {
        // A quiet period with no message at all is taken as recovery from ERROR.
        if (status == ConnectionStatus.ERROR)
        {
          updateConnectionStatusTo(ConnectionStatus.CONNECTED);
        }

        // An interrupted wait is treated the same as a timeout, because message stays null.
        return;
      }

      if (debugEnabled)
        logger.Debug("Processing message of type " + getMessageSimpleName(message) + ", record: " + getNameOfRecord(message));

      // Process the message depending on the type of message
      if (message is MessageRecordToSend)
      {
        processRecordToSend((MessageRecordToSend)message);
      }
      else if (message is MessageRecordReceived)
      {
        processRecordReceived((MessageRecordReceived)message);
      }
      else if (message is MessageReportRecordStatus)
      {
        processReportStatus((MessageReportRecordStatus)message);
      }
      else if (message is MessageTimerEvent)
      {
        processTimerEvent((MessageTimerEvent)message);
      }
      else
      {
        logger.Error(new LocalizedErrorMessage("AU-CO-E002","Unknown message of type ''{0}'' ignored", message.GetType().FullName));
      }

      // The send flag is re-evaluated after every message, since each handler may change timers,
      // the queue or the status.
      updateSendQFlag();
    }

    /// <summary>
    /// Routes one client record towards extern after checking status, supported names and whether a
    /// reply is still expected.
    /// </summary>
    private void processRecordToSend(MessageRecordToSend message)
    {
      Record rec = message.getRecord();

      // if connection is not connected: send SEND_FAILED and report an empty reply to Intern
      if (status != ConnectionStatus.CONNECTED && status != ConnectionStatus.ERROR)
      {
        // The status is checked again because it may have changed between queuing in sendRecord
        // and processing here.
        sendStatusMessageToIntern(rec, RecordStatus.SEND_FAILED);
        sendEmptyReplyToIntern(rec);
      }
      else
      {
        // if record is not supported: look if there is an alternate form and try this
        string alternateName = null;

        // An unsupported name is renamed when getAlternateName finds one; e.g. a reply named "xyz"
        // becomes "answerxyz" when that is supported, or its base name when only that is. Queries
        // are never renamed.
        if (!isSupportedRecord(rec)
            && (alternateName = getAlternateName(rec)) != null)
        {
          if (debugEnabled)
            logger.Debug("Client tried to send " + rec.getName() + ". Transforming to " + alternateName);

          rec.setName(alternateName);
        }
        else if (!isSupportedRecord(rec))
        {
          // Reached when no alternate name exists either; getAlternateName has already logged a
          // warning.
          logger.Debug("Client tried to send unsupported record: " + rec.getName());

          sendStatusMessageToIntern(rec, RecordStatus.NOT_SUPPORTED);
          sendEmptyReplyToIntern(rec);

          return;
        }

        // if record is a reply and we were waiting for it: modify priority and send it, otherwise return SEND_FAILED
        bool send = false;

        // A reply is only sent while the intern timer is still waiting for an answer to exactly
        // the record it replies to; otherwise the client is told TOO_LATE and nothing goes out.
        if (rec.getReplyToRecord() != null)
        {
          if (currentInternTimer != null
              && getTimerType(currentInternTimer).Equals(TIMER_WAITING_FOR_ANSWER_FROM_INTERN)
              && currentInternTimer.getParam() == rec.getReplyToRecord())
          {
            // cancel the timer and force the reply to be sent first
            cancelCurrentInternTimer();
            // The reply overtakes queued ordinary batches.
            rec.setPriority(PRIORITY_FIRST_RECORD);

            // rec may only contain a few, temporary fields, 
            // needing copied values from the matching query:
            // merge the fields of the reply record to send
            // with the fields of the record used for creating the reply
            mergeFieldsInto(rec, rec.getReplyToRecord());

            // The reply is then renamed through getAlternateName unless it is empty.
            send = true;

            // transform replies like answerxyz to xyz, if no new fields are supported.
            if (!rec.isEmpty()) rec.setName(getAlternateName(rec));
          }
          else
          {
            // if there was no reply expected, just send status TOO_LATE
            sendStatusMessageToIntern(rec, RecordStatus.TOO_LATE);
          }
        }
        else
        {
          send = true;
        }

        if (send)
        {
          // false makes the batch remember this record, so later status reports go back to the
          // client.
          sendRecordToExtern(rec, false);
        }
      }
    }

    /// <summary>
    /// Handles one record from extern: accept it, settle whichever extern wait it answers, start
    /// new waits, and forward it to the clients.
    /// </summary>
    private void processRecordReceived(MessageRecordReceived message)
    {
      // if connection is in status ERROR and data arrives than we are connected
      if (status == ConnectionStatus.ERROR)
      {
        // Any data from the device proves the link works again.
        updateConnectionStatusTo(ConnectionStatus.CONNECTED);
      }

      Record rec = message.getRecord();

      // Auswertung, wenn xml nicht eingelesen worden ist
      if (rec.getName() == null)
      {
        // A record without a name is dropped before any accept is sent.
        return;
      }

      // send accept for every received record
      sendAcceptRecordToExtern(rec);

      // Type and validity are taken before the timer is cancelled, because
      // isValidReplyToCurrentTimer reads currentExternTimer and the cancel clears it. Any received
      // record ends the extern wait, valid or not.
      string externTimerType = getTimerType(currentExternTimer);
      Record timerParam = null;
      bool replyIsValid = isValidReplyToCurrentTimer(rec);

      if (!externTimerType.Equals(TIMER_NONE))
      {
        // timer is still running
        timerParam = currentExternTimer.getParam();
        cancelCurrentExternTimer();
      }

      if (externTimerType.Equals(TIMER_WAITING_FOR_ACCEPT_FROM_EXTERN))
      {
        // process answer for accept
        if (replyIsValid)
        {
          // report status for the original record that was used to create an accept record
          Record createdFrom = RecordBatch.getCreatedFrom(timerParam);

          // Only the last record of a batch reports success, so a multi-record batch gives the
          // client a single SEND_SUCCESSFUL.
          if (createdFrom != null
              && RecordBatch.isLastInBatch(timerParam))
          {
            sendStatusMessageToIntern(createdFrom, RecordStatus.SEND_SUCCESSFUL);
          }

          // Passes the accept record so updatePollStatus can see whether it asks for a repeated
          // poll.
          updatePollStatus(createdFrom, rec, true);
        }
        else
        {
          // accept failed
          Record createdFrom = RecordBatch.getCreatedFrom(timerParam);
          
          if (createdFrom != null)
          {
            // A wrong record instead of the accept fails the whole batch: the client gets
            // ACCEPT_FAILED, an empty reply for queries, and the rest of the batch is discarded.
            sendStatusMessageToIntern(createdFrom, RecordStatus.ACCEPT_FAILED);
            sendEmptyReplyToIntern(createdFrom);
            removeBatchFromSendQueue(timerParam);
          }
          
          if (isStartUpRecord(timerParam))
          {
            // The startup record is sent again whenever its accept fails.
            sendStartupRecordToExtern();
          }
        }
      }
      else if (externTimerType.Equals(TIMER_WAITING_FOR_ANSWER_FROM_EXTERN))
      {
        // process answer to wantsToSend
        if (replyIsValid)
        {
          // Links the answer to the query it answers, before it is forwarded below.
          rec.setReplyToRecord(timerParam);
        }
        else
        {
          // A non-matching record ends the wait for an answer; the client gets an empty reply, and
          // the record itself may still be forwarded below if it has content.
          sendEmptyReplyToIntern(timerParam);
        }
      }
      else if (externTimerType.Equals(TIMER_WAITING_FOR_ENDBATCH_FROM_EXTERN))
      {
        // if this is an endbatch message, cancel the intern timer
        if (rec.isEndBatch()
          && getTimerType(currentInternTimer).Equals(TIMER_WAITING_FOR_ANSWER_FROM_INTERN))
        {
          // The end of the batch also ends a pending wait for an internal answer.
          cancelCurrentInternTimer();
        }

        // if this record is not a beginbatch or an endbatch message, restart the timer
        if (!rec.isEndBatch() && !rec.isBeginBatch())
        {
          // Every data record inside the batch restarts the wait with that record as parameter; a
          // query doubles the timeout in startExternTimer.
          startExternTimer(rec, TIMER_WAITING_FOR_ENDBATCH_FROM_EXTERN);
        }
      }

      if (!replyIsValid)
      {
        // Uses the three-argument overload, which restarts polling from the first poll record only
        // when timerParam is a poll record with an accept form.
        updatePollStatus(timerParam, null, false);
      }

      // A new query from extern replaces any internal wait with a wait for the client's answer,
      // which processRecordToSend checks for.
      if (rec.isQuery())
      {
        // if a new query comes in, we don't wait for anything intern any longer
        cancelCurrentInternTimer();

        // and we wait for an answer from intern
        startInternTimer(rec, TIMER_WAITING_FOR_ANSWER_FROM_INTERN);
      }

      // begin a batch sequence monitoring by waiting for a matching endBatch message, otherwise a reply waiting timeout is expected
      else if (rec.isBeginBatch() && isSupportedRecord("endbatch" + rec.getBaseName()))
      {
        // Batch monitoring starts only when the matching endbatch record, e.g. "endbatchorder" for
        // base name "order", is supported. A query never starts it here.
        startExternTimer(rec, TIMER_WAITING_FOR_ENDBATCH_FROM_EXTERN);
      }

      // Forwarded when it has content, or when it is a valid answer to a pending query even if
      // empty; accepts are never forwarded.
      if ((!rec.isEmpty()
           || (externTimerType.Equals(TIMER_WAITING_FOR_ANSWER_FROM_EXTERN) && replyIsValid))
          && !rec.isAccept())
      {
        sendRecordToIntern(rec);
      }
    }

    /// <summary>
    /// Handles the low level's report for one sent record and decides what waits or client notices
    /// follow.
    /// </summary>
    private void processReportStatus(MessageReportRecordStatus message)
    {
      Record rec = message.getRecord();

      bool success = MessageReportRecordStatus.isSuccess(message.getStatus());

      // A failure before the last record discards the rest of the batch; reportRecordStatus
      // already removes a batch once it has no further record.
      if (!RecordBatch.isLastInBatch(rec) && !success)
      {
        removeBatchFromSendQueue(rec);
      }

      Record createdFrom = RecordBatch.getCreatedFrom(rec);

      // Two-argument overload: handles poll records without an accept form, moving to the next
      // poll on success or back to the first on failure.
      updatePollStatus(createdFrom, success);

      if (acceptSupported(rec))
      {
        // A record with an accept form starts the accept wait whatever the reported status; the
        // outcome is settled when the accept arrives or the timer fires.
        startExternTimer(rec, TIMER_WAITING_FOR_ACCEPT_FROM_EXTERN);
      }
      else if (createdFrom == null)
      {
        // Records not created from a client record produce no client notice; only a failed startup
        // record is resent.
        if (!success)
        {
          if (isStartUpRecord(rec))
          {
            sendStartupRecordToExtern();
          }
        }
      }
      else if (success)
      {
        if (RecordBatch.isLastInBatch(rec))
        {
          // Success is reported once per batch, and a query then waits for its answer from extern.
          sendStatusMessageToIntern(createdFrom, message.getStatus());

          if (createdFrom.isQuery())
          {
            startExternTimer(createdFrom, TIMER_WAITING_FOR_ANSWER_FROM_EXTERN);
          }
        }
      }
      else
      {
        // Failure is reported at once, with an empty reply for queries.
        sendStatusMessageToIntern(createdFrom, message.getStatus());
        sendEmptyReplyToIntern(createdFrom);
      }
    }

    /// <summary>
    /// Handles one fired timer on the connection thread; the timer service only queued it through
    /// onTimer.
    /// </summary>
    private void processTimerEvent(MessageTimerEvent message)
    {
      Timer<Record> timer = message.getTimer();
      string type = timer.getKind();

      // ignore cancelled Timers
      if (timer.isCancelled())
      {
        // A timer can be cancelled after its event was queued; such events are dropped here.
        return;
      }

      // we do not want 100s of these useless messages, thus only log these when explicitly asked for:
      Record param = timer.getParam();
      // Poll timers fire constantly, so their debug line is left out.
      if (type != TIMER_POLL && debugEnabled)
        logger.Debug("Processing " + type + "-timeout for record: " + param.getName());

      if (type.Equals(TIMER_WAITING_FOR_ANSWER_FROM_INTERN))
      {
        // The slot is cleared because this timer has fired and cannot be cancelled any more.
        currentInternTimer = null;

        // queried data from extern arrived from extern but not answered by intern in time
        logger.Warn("Query from extern was not answered by intern in time");

        // The device asked but the client did not answer in time, so an empty reply goes to
        // extern.
        sendEmptyReplyToExtern(param);
      }
      else if (type.Equals(TIMER_WAITING_FOR_ANSWER_FROM_EXTERN))
      {
        currentExternTimer = null;

        // querey from intern was not answered by extern in time
        logger.Warn("Query from intern was not answered by extern in time");

        sendEmptyReplyToIntern(param);
      }
      else if (type.Equals(TIMER_WAITING_FOR_ACCEPT_FROM_EXTERN))
      {
        currentExternTimer = null;

        logger.Warn("No accept by extern in time.");

        // take connection to error-state if we just switch from connected to ERROR
        if (status == ConnectionStatus.CONNECTED)
        {
          // A missing accept moves CONNECTED to ERROR; an ERROR state is left as it is.
          updateConnectionStatusTo(ConnectionStatus.ERROR);
        }

        // report record status intern
        Record createdFrom = RecordBatch.getCreatedFrom(param);

        if (createdFrom != null)
        {
          sendStatusMessageToIntern(createdFrom, RecordStatus.ACCEPT_FAILED);
          removeBatchFromSendQueue(param);
        }

        if (isStartUpRecord(param))
        {
          // The startup record is retried on every accept timeout; polling and the query check are
          // skipped.
          sendStartupRecordToExtern();
          return;
        }

        if (highLevel.isRecordPoll(param))
        {
          // A poll without accept restarts polling from the first poll record.
          startFirstPollTimer();
          return;
        }

        if (param.isQuery())
        {
          sendEmptyReplyToIntern(createdFrom);
        }
      }
      else if (type.Equals(TIMER_POLL))
      {
        // The poll record is sent with isInternalRecord false, so its batch records it as
        // createdFrom; sendStatusMessageToIntern still suppresses notices for poll records.
        sendRecordToExtern(param, false);
      }
      else if (type.Equals(TIMER_WAITING_FOR_ENDBATCH_FROM_EXTERN))
      {
        // A missing endbatch only ends the wait; nothing is reported.
        currentExternTimer = null;
      }
      else
      {
        logger.Error(new LocalizedErrorMessage("AU-CO-E003","got unsupported timer-event: {0}", type));
      }
    }

    /// <summary>
    /// Decides whether a received record answers the pending extern wait; with no extern wait the
    /// answer is true.
    /// </summary>
    private bool isValidReplyToCurrentTimer(Record record)
    {
      // Intern is no problem
      string innerTimerType = getTimerType(currentInternTimer);
      // While a client answer is pending, no received record counts as a valid reply.
      if (innerTimerType.Equals(TIMER_WAITING_FOR_ANSWER_FROM_INTERN))
        return false;

      string externTimerType = getTimerType(currentExternTimer);

      // if we wait for an accept from the extern
      if (externTimerType.Equals(TIMER_WAITING_FOR_ACCEPT_FROM_EXTERN))
      {
        // check, if the received record is an accept (at this point, an answer to our request)
        Record param = currentExternTimer.getParam();

        // an accept which match the waiting timer type and the key at last or if accept is optional
        return record.isAccept() ? isValidKeyMatch(param, record) : highLevel.isRecordOptional(param.getAcceptName());
      }
      else if (externTimerType.Equals(TIMER_WAITING_FOR_ANSWER_FROM_EXTERN))
      {
        // if we wait for an answer from the extern: is it really an answer, does the key match?
        Record param = currentExternTimer.getParam();
        // An answer matches when base names are equal and the keys pass isValidKeyMatch.
        return param.getBaseName().Equals(record.getBaseName())
               && isValidKeyMatch(param, record);
      }

      // we do not wait for anything from extern
      return true;
    }

    /// <summary>
    /// Keys match when equal or when either is null; e.g. "7" with null gives true, "7" with "8"
    /// gives false.
    /// </summary>
    private static bool isValidKeyMatch(Record record1, Record record2)
    {
      if (record1.getKey() == null || record2.getKey() == null)
      {
        return true;
      }
      return record1.getKey().Equals(record2.getKey());
    }

    private void removeBatchFromSendQueue(Record record)
    {
      // Removes the whole batch the record belongs to, not just the record.
      sendQueue.Remove(record.getRecordBatch());
    }

    /// <summary>
    /// Raises the send flag only when the low level may send now. Runs on the connection thread and
    /// on the low-level thread in processReceivedRecord; the nested lock taken via
    /// sendStartupRecordToExtern is re-entrant.
    /// </summary>
    private void updateSendQFlag()
    {
      lock (sendQueueFlag)
      {
        if (status != ConnectionStatus.CONNECTED && status != ConnectionStatus.ERROR)
        {
          setSendQueueFlagRaised(false);
        }
        else
        {
          RecordBatch firstBatch = sendQueue.Peek();

          if (firstBatch == null)
          {
            // nichts zu senden
            setSendQueueFlagRaised(false);
          }
          else if (firstBatch.getPriority() == PRIORITY_FIRST_RECORD)
          {
            // bei der ersten PRIORITY_FIRST_RECORD
            setSendQueueFlagRaised(true);
          }
          else if (
            // verarbeiten einer empfangenen Nachricht oder 
            incomingMessages.Peek() is MessageRecordReceived 
            || incomingMessages.Peek() is MessageReportRecordStatus)
          {
            // Pending received records and status reports are processed first, since they may
            // cancel timers or remove batches.
            setSendQueueFlagRaised(false);
          }
          else if (currentInternTimer != null || currentExternTimer != null)
          {
            // warten
            setSendQueueFlagRaised(false);
          }
          else
          {
            // frei - senden
            setSendQueueFlagRaised(true);
          }
        }
      }
    }

    private void sendAcceptRecordToExtern(Record record)
    {
      if (acceptSupported(record))
      {
        // Fields are copied into a new dictionary, so writeRecord's additions land on the accept,
        // not on the received record; the reply link lets writeRecord add replytomessageid.
        Record acceptRecord = new Record(record.getAcceptName());
        acceptRecord.setFields(new Dictionary<string,Value>(record.getFields()));
        acceptRecord.setReplyToRecord(record);
        acceptRecord.setPriority(PRIORITY_FIRST_RECORD);

        // true: the accept has no client record, so its status is never reported to a client.
        sendRecordToExtern(acceptRecord, true);
      }
    }

    private void sendMessageToIntern(Message message)
    {
      if (message is MessageReportRecordStatus)
      {
        // This local status is the record status and hides the connection-status field.
        int status = (int)((MessageReportRecordStatus)message).getStatus();

        if (debugEnabled)
          logger.Debug("Reporting recordstatus to client for record " + getNameOfRecord(message)
            + " with status " + RecordStatusString[status]);
      }
      else if (message is MessageRecordReceived)
      {
        if (debugEnabled)
          logger.Debug("Sending to intern " + getNameOfRecord(message));
      }

      // outgoingMessages is the inherited queue read by the clients.
      outgoingMessages.Add(message);
    }

    /// <summary>
    /// Translates a record into a batch and queues it; records are dropped with a warning when not
    /// CONNECTED or ERROR.
    /// </summary>
    private void sendRecordToExtern(Record record, bool isInternalRecord)
    {
      if (status != ConnectionStatus.CONNECTED
           && status != ConnectionStatus.ERROR)
      {
        logger.Warn("Cannot send record, device is not connected. Record '" + record.getName() + "' will be dumped");
        return;
      }

      if (debugEnabled)
        logger.Debug("Sending record to extern: " + record.getName());

      // May yield several low-level records for one record; null means the high-level protocol
      // failed.
      IList<Record> recordList = writeRecord(record);
      RecordBatch recordBatch;

      if (recordList == null)
      {
        logger.Error(new LocalizedErrorMessage("AU-CO-E005","Highlevel could not write record {0}", record.getName()));
        return;
      }

      foreach (Record rec in recordList)
      {
        // Each low-level record gets the original's priority, key and fields.
        rec.setPriority(record.getPriority());
        rec.setKey(record.getKey());
        rec.setFields(record.getFields());
      }

      recordBatch = new RecordBatch(recordList);

      if (!isInternalRecord)
      {
        // Only client records are remembered as createdFrom; processReportStatus and reset report
        // only for batches that have one.
        recordBatch.setCreatedFrom(record);
      }

      addBeginEndRecordsToBatch(recordBatch, record);

      sendQueue.Add(recordBatch);
    }

    /// <summary>
    /// Wraps the batch with beginbatch/endbatch records when the high-level protocol supports them;
    /// e.g. base name "order" adds "beginbatchorder" first and "endbatchorder" last.
    /// </summary>
    private void addBeginEndRecordsToBatch(RecordBatch recordBatch, Record record)
    {
      if (isSupportedRecord("beginbatch" + record.getBaseName()))
      {
        Record beginRecord = new Record();
        beginRecord.setName("beginbatch" + record.getBaseName());
        beginRecord.setFields(record.getFields());

        // Only the first record written for the begin record is used.
        beginRecord = writeRecord(beginRecord)[0];
        recordBatch.insertRecord(0, beginRecord);
      }

      if (isSupportedRecord("endbatch" + record.getBaseName()))
      {
        Record endRecord = new Record();
        endRecord.setName("endbatch" + record.getBaseName());
        endRecord.setFields(record.getFields());

        endRecord = writeRecord(endRecord)[0];
        recordBatch.addRecord(endRecord);
      }
    }

    private void startInternTimer(Record record, string timerType)
    {
      int reduction = 0;

      if (timerType.Equals(TIMER_WAITING_FOR_ANSWER_FROM_INTERN))
      {
        // The answer-from-intern wait runs 100 below replyTimeout; e.g. 5000 gives 4900.
        reduction = 100;
      }

      currentInternTimer = addRelativeTimer(timerType, record, replyTimeout - reduction);
    }

    private void startExternTimer(Record record, string timerType)
    {
      if (record.isQuery() && timerType.Equals(TIMER_WAITING_FOR_ENDBATCH_FROM_EXTERN))
      {
        // A query inside a batch gets twice the timeout, e.g. 5000 gives 10000; 2L keeps the
        // product in long arithmetic.
        currentExternTimer = addRelativeTimer(timerType, record, 2L * replyTimeout);
      }
      else
      {
        currentExternTimer = addRelativeTimer(timerType, record, replyTimeout);
      }
    }

    private void updatePollStatus(Record pollRecord, bool sendSuccessful)
    {
      // Covers poll records without an accept form; those with one are handled by the
      // three-argument overload once the accept arrives.
      if (pollRecord == null || !highLevel.isRecordPoll(pollRecord) || acceptSupported(pollRecord))
      {
        return;
      }

      if (sendSuccessful)
      {
        startNextPollTimer(pollRecord, false);
      }
      else
      {
        startFirstPollTimer();
      }
    }

    private void updatePollStatus(Record pollRecord, Record acceptRecord, bool sendSuccessful)
    {
      // Covers poll records that have an accept form and are not the startup record.
      if (pollRecord == null
          || !highLevel.isRecordPoll(pollRecord)
          || !acceptSupported(pollRecord)
          || isStartUpRecord(pollRecord))
      {
        return;
      }

      if (!sendSuccessful)
      {
        // A failed accept restarts polling from the first poll record.
        startNextPollTimer(null, false);
      }
      else if (highLevel.isRecordRepeatPoll(acceptRecord))
      {
        // When the accept asks for a repeat, the same poll record is sent again after minPoll.
        startNextPollTimer(pollRecord, true);
      }
      else
      {
        startNextPollTimer(pollRecord, false);
      }
    }

    private void startFirstPollTimer()
    {
      startNextPollTimer(null, false);
    }

    private void startNextPollTimer(Record lastPollRecord, bool repeat)
    {
      // maxPoll of zero or less, or no poll records, disables polling entirely.
      if (maxPoll <= 0 || pollRecords == null || pollRecords.Count == 0)
      {
        return;
      }

      if (lastPollRecord == null)
      {
        // Polling restarts with the first poll record after a fixed 100.
        addRelativeTimer(TIMER_POLL, pollRecords[0], 100L);
        return;
      }

      if (repeat)
      {
        addRelativeTimer(TIMER_POLL, lastPollRecord, minPoll);
        return;
      }

      // after the last poll record start over with the first one, waiting the maximum poll time
      int nextIndex = pollRecords.IndexOf(lastPollRecord) + 1;
      long timeout = minPoll;

      if (nextIndex > pollRecords.Count - 1)
      {
        nextIndex = 0;
        timeout = maxPoll;
      }

      addRelativeTimer(TIMER_POLL, pollRecords[nextIndex], timeout);
    }

    private Timer<Record> addRelativeTimer(string timerType, Record record, long timeout)
    {
      // The timer is keyed by getTimerKey and carries the record as its parameter.
      return timerService.addRelativeTimer(timerType, getTimerKey(record), timeout, 0L, record);
    }

    protected static string getTimerKey(Record record)
    {
      // A null key gives an empty suffix, e.g. name "status" with no key gives "status_".
      return record.getName() + "_" + record.getKey();
    }

    private void cancelCurrentInternTimer()
    {
      // The slot is cleared even when the timer has already fired or gone.
      if (currentInternTimer != null && !timerService.cancelTimer(currentInternTimer))
      {
        logger.Debug("Cannot cancel current intern timer: It does not exist any more.");
      }

      currentInternTimer = null;
    }

    private void cancelCurrentExternTimer()
    {
      if (currentExternTimer != null && !timerService.cancelTimer(currentExternTimer))
      {
        logger.Debug("Cannot cancel current extern timer: It does not exist any more.");
      }

      currentExternTimer = null;
    }

    private string getMessageSimpleName(Message message)
    {
      return message.GetType().Name;
    }

    private string getNameOfRecord(Message message)
    {
      // Casts the message to RecordHandler to read its record's name.
      return ((RecordHandler)message).getRecord().getName();
    }

    /// <summary>
    /// Copies only missing fields, so reply values win; e.g. reply {a=1} and query {a=2, b=3} give
    /// {a=1, b=3}.
    /// </summary>
    private static void mergeFieldsInto(Record record, Record replyToRecord)
    {
      foreach (KeyValuePair<string, Value> entry in replyToRecord.getFields())
      {
        if (!record.getFields().ContainsKey(entry.Key))
        {
          record.getFields()[entry.Key]= entry.Value;
        }
      }
    }

    private void sendRecordToIntern(Record record)
    {
      // don't send accept records to Intern
      if (!record.isAccept())
      {
        // The accept check here repeats the one in processRecordReceived, so no caller can forward
        // an accept.
        sendMessageToIntern(new MessageRecordReceived(record));
      }
    }

    private void sendEmptyReplyToIntern(Record record)
    {
      // Only queries get an empty reply; e.g. base name "stock" gives "emptystock" without
      // priority, as it goes to the clients, not the send queue.
      if (record.isQuery())
      {
        String emptyName = "empty" + record.getBaseName();

        if (debugEnabled)
          logger.Debug("Auto-response " + emptyName + " by connection");

        sendMessageToIntern(new MessageRecordReceived(
                              getEmptyReplyRecord(record, emptyName, false)));
      }
    }

    private void sendStatusMessageToIntern(Record record, RecordStatus status)
    {
      // Poll and startup records are internal and never reported to clients; their outcome also
      // leaves the connection status unchanged.
      if (!highLevel.isRecordPoll(record) && !isStartUpRecord(record))
      {
        sendMessageToIntern(new MessageReportRecordStatus(record, status));

        // check, whether our status is not yet set to error or CONNECTED
        if ((status == RecordStatus.SEND_FAILED) || (status == RecordStatus.ACCEPT_FAILED))
        {
          // SEND_FAILED and ACCEPT_FAILED move CONNECTED to ERROR; every other status, including
          // NOT_SUPPORTED and TOO_LATE, moves ERROR back to CONNECTED.
          if (this.status == ConnectionStatus.CONNECTED)
          {
            updateConnectionStatusTo(ConnectionStatus.ERROR);
          }
        }
        else if (this.status == ConnectionStatus.ERROR)
        {
          updateConnectionStatusTo(ConnectionStatus.CONNECTED);
        }
      }
    }

    private void sendEmptyReplyToExtern(Record record)
    {
      string emptyName = getEmptyReplyRecordName(record);

      if (emptyName == null)
      {
        logger.Error(new LocalizedErrorMessage("AU-CO-E006","Cannot send empty reply to received query ''{0}'', because there is no supported answer record", record.getName()));
      }
      else
      {
        // Sent as an internal priority record, so no status goes back to a client.
        sendRecordToExtern(getEmptyReplyRecord(record, emptyName, true), true);
      }
    }

    private void sendStartupRecordToExtern()
    {
      Record startupRecord = highLevel.getStartupRecord();

      if (startupRecord != null)
      {
        // A startup record that is itself a poll record is not sent while polling is disabled.
        if (highLevel.isRecordPoll(startupRecord) && maxPoll <= 0)
          return;

        startupRecord.setPriority(PRIORITY_FIRST_RECORD);
        sendRecordToExtern(startupRecord, true);

        lock (sendQueueFlag)
        {
          // The flag is updated at once, because onConnect calls this outside processMessage.
          updateSendQFlag();
        }
      }
    }

    private Record getEmptyReplyRecord(Record record, string emptyName, bool isPriorityMessage)
    {
      Record emptyReplyRecord = new Record(emptyName);
      emptyReplyRecord.setReplyToRecord(record);
      // A copy of the query's fields, so writeRecord's additions do not change the query; the
      // copied key lets isValidKeyMatch accept the reply.
      IDictionary<string, Value> fields = new Dictionary<string, Value>(record.getFields());
      emptyReplyRecord.setFields(fields);
      emptyReplyRecord.setKey(record.getKey());

      if (isPriorityMessage)
      {
        emptyReplyRecord.setPriority(PRIORITY_FIRST_RECORD);
      }

      return emptyReplyRecord;
    }

    private string getEmptyReplyRecordName(Record record)
    {
      string baseName = record.getBaseName();

      // Preference order for base "stock": "emptystock", then "answerstock", then "stock"; null
      // when none is supported.
      if (isSupportedRecord("empty" + baseName))
      {
        return "empty" + baseName;
      }
      else if (isSupportedRecord("answer" + baseName))
      {
        return "answer" + baseName;
      }
      else if (isSupportedRecord(baseName))
      {
        return baseName;
      }

      logger.Warn(new LocalizedErrorMessage("AU-CO-E004","Cannot find an appropriate supported message for ''{0}''", record.getName()));
      return null;
    }

    private string getAlternateName(Record record)
    {
      // Queries have no alternate form.
      if (record.isQuery())
      {
        return null;
      }

      string baseName = record.getBaseName();

      // "answer" plus base name is only offered for records that reply to something.
      if (record.getReplyToRecord() != null
          && isSupportedRecord("answer" + baseName))
      {
        return "answer" + baseName;
      }

      if (isSupportedRecord(baseName))
      {
        return baseName;
      }

      logger.Warn(new LocalizedErrorMessage("AU-CO-E004","Cannot find an appropriate supported message for ''{0}''", record.getName()));
      return null;
    }

    private bool acceptSupported(Record record)
    {
      return isSupportedRecord(record.getAcceptName());
    }

    private string getTimerType(Timer<Record> timer)
    {
      return timer == null ? TIMER_NONE : timer.getKind();
    }

    private void reset()
    {
      lock (sendQueueFlag)
      {
        // The flag is lowered first so the low level cannot take a batch while the queue is
        // emptied.
        setSendQueueFlagRaised(false);

        // Empty SendQueue by Message to the SysView that the Action has Failed
        logger.Debug("connection reset: removing pending records");
        foreach (RecordBatch recordBatch in sendQueue)
        {
          if (recordBatch.getCreatedFrom() != null)
          {
            // Every client record still queued gets SEND_FAILED and, for queries, an empty reply
            // before the queue is cleared.
            sendStatusMessageToIntern(recordBatch.getCreatedFrom(), RecordStatus.SEND_FAILED);
            sendEmptyReplyToIntern(recordBatch.getCreatedFrom());
          }
        }
        sendQueue.Clear();

        logger.Debug("connection reset: expiring timers");
        // Pending timers are expired.
        timerService.expireAll();
      }
    }

    private bool isStartUpRecord(Record record)
    {
      return highLevel.isRecordStartUp(record);
    }

    private bool isSupportedRecord(string recordName)
    {
      return highLevel.isRecordSupported(recordName);
    }

    private bool isSupportedRecord(Record record)
    {
      return isSupportedRecord(record.getName());
    }

    ////////////////////////
    //////// Getter/Setter
    ////////////////////////
    public HighLevelProtocol getHighLevelProtocol()
    {
      return highLevel;
    }

    public void setHighLevelProtocol(HighLevelProtocol hlProtocol)
    {
      highLevel = hlProtocol;
      // pollRecords is read once here, so this must happen before the connection starts polling.
      pollRecords = highLevel.getPollRecords();
    }

    public LowLevelProtocol getLowLevelProtocol()
    {
      return lowLevelProtocol;
    }

    public void setLowLevelProtocol(LowLevelProtocol lowLevelProtocol)
    {
      this.lowLevelProtocol = lowLevelProtocol;
    }

    protected TimerService<Record> getTimerService()
    {
      return timerService;
    }

    protected virtual void setTimerService(TimerService<Record> timerService)
    {
      this.timerService = timerService;
      // The listener is registered before start, so no timer event is raised with no listener;
      // virtual so a subclass can supply another timer service.
      this.timerService.addListener(this);
      this.timerService.start();
    }

    ////////////////////////
    //// Messages from
    //// LowLevelHandler
    ////////////////////////

    public void onConnect()
    {
      // CONNECTED is set first because sendRecordToExtern drops records in any other state.
      updateConnectionStatusTo(ConnectionStatus.CONNECTED);
      sendStartupRecordToExtern();
      startFirstPollTimer();
    }

    public void onDisconnect()
    {
      updateConnectionStatusTo(ConnectionStatus.DISCONNECTED);
      // Disconnect fails all queued client records and expires timers through reset.
      reset();
    }

    public void processReceivedRecord(Record record)
    {
      // Runs on the low-level thread; matchRecord learns ids and tags the record, and unmatched
      // records are dropped.
      record = matchRecord(record);

      if (record == null)
      {
        logger.Warn("Received unmatchable record from extern, ignoring it,...");
        return;
      }

      if (debugEnabled)
        logger.Debug("received a record from extern: " + record.getName() + ", key: " + record.getKey());

      lock (sendQueueFlag)
      {
        incomingMessages.Add(new MessageRecordReceived(record));
        // Queued and re-evaluated under the flag lock; with a received record at the head of the
        // inbox the flag is lowered unless the head batch has PRIORITY_FIRST_RECORD.
        updateSendQFlag();
      }
    }

    public void reportRecordStatus(Record record, RecordStatus status)
    {
      // remove old batch after error - batch is removed by RecordStatus.SEND_SUCCESSFUL normally
      RecordBatch recordBatch = record.getRecordBatch();

      // Advances the batch to its next record; once none is left the batch leaves the queue,
      // whatever the status.
      if (!recordBatch.goToNextRecord())
      {
        sendQueue.Remove(recordBatch);
      }

      if (debugEnabled)
        logger.Debug("received a status-message from extern for " + record.getName()
          + ", status: " + RecordStatusString[(int)status]);

      lock (sendQueueFlag)
      {
        incomingMessages.Add(new MessageReportRecordStatus(record, status));
        // Sending stays paused until the connection thread has processed this status and
        // updateSendQFlag runs again.
        setSendQueueFlagRaised(false);
      }
    }

    public void waitForSomethingToSend()
    {
      // Blocks the low-level sender until the flag is raised.
      sendQueueFlag.waitForRaisedFlag();
    }

    public Record getRecordToSend()
    {
      // The batch is peeked, not removed; it leaves the queue only through reportRecordStatus, an
      // error or reset. Returns null when nothing is queued.
      RecordBatch recordBatch = sendQueue.Peek();
      
      if (recordBatch != null)
      {
        recordBatch.setPriority(PRIORITY_CURRENT_BATCH);
        return recordBatch.getCurrentRecord();
      }
      
      return null;
    }

    private void setSendQueueFlagRaised(bool setRaised)
    {
      if (setRaised)
      {
        sendQueueFlag.raiseFlag();
      }
      else
      {
        sendQueueFlag.lowerFlag();
      }
    }

    ////////////////////////
    /// Messages from
    /// TimerServiceListener
    ////////////////////////

    public void onTimer(Timer<Record> timer)
    {
      // Runs on the timer service's thread; only queues the event so handling stays on the
      // connection thread.
      incomingMessages.Add(new MessageTimerEvent(timer));
    }

    ////////////////////////
    /// Messages from
    /// Connection
    ////////////////////////

    public override void startConnection()
    {
      // A second call while STARTED does nothing. The timer service is created before the thread,
      // and the thread before the low-level protocol, so the first events find both ready.
      lock (this)
      {
        if (status == ConnectionStatus.STARTED)
          return;

        updateConnectionStatusTo(ConnectionStatus.STARTED);
        setTimerService(new TimerService<Record>());
        connectionThread = new ConnectionThread(this);
        connectionThread.setName("Connection " + senderID);
        connectionThread.Start();

        lowLevelProtocol.startLowLevelProtocol(senderID);
        log4net.MDC.Remove(SENDERID);  // remove the thread ProperyMap item created in the ConnectionThread.onStart() function...
      }
    }

    public override void stopConnection()
    {
      lock (this)
      {
        // The low level stops first so no new records or reports arrive; the thread's onStop then
        // runs reset and drains the inbox, and the timer service stops last.
        lowLevelProtocol.stopLowLevelProtocol();

        if (connectionThread != null)
        {
          connectionThread.requestStop();
          connectionThread = null;
        }

        if (timerService != null)
        {
          timerService.requestStop();
          timerService = null;
        }

        // Both fields are nulled, so a later startConnection creates a fresh thread and timer
        // service.
        updateConnectionStatusTo(ConnectionStatus.STOPPED);
      }
    }



    public WaitableFlag getSendQueueFlag()
    {
      return sendQueueFlag;
    }

    public int getSendQueueLength()
    {
      return sendQueue.Count;
    }


    public override bool isIdle() // for test case validation only
    {
      // Only the inbox is checked, not sendQueue.
      return incomingMessages.Count == 0;
    }


    public override bool Equals(object obj)
    {

      // Connections are equal when senderID and connectionGroup are equal; GetHashCode combines
      // the same two values.
      if (obj == null || !(obj is Connection))
        return false;

      BaseConnection conn2 = (BaseConnection)obj;

      return (senderID.Equals(conn2.getSenderID()) && connectionGroup.Equals(conn2.getConnectionGroup()));

    }

    public override int GetHashCode()
    {
      return senderID.GetHashCode() + connectionGroup.GetHashCode();
    }

    /////////////////////////////
    // Messages from Messenger
    // Interface Implementation
    /////////////////////////////

    /// <summary>
    /// The low level (e.g. tcp) protocol uses this to translate a
    /// Aurelio record into a sequence of R-Port records which it
    /// dispatches back to the Aurelio-Connection.
    /// </summary>
    public IList<Record> writeRecord(Record record)
    {
      // Changes the record's own field dictionary in place before the high-level protocol formats
      // it.
      IDictionary<string, Value> fields = record.getFields();

      // set sneder and receiver ID
      fields[RECEIVERID] = new ValueString(currentSenderID);

      // senderid is written only once a non-empty receiver id is known.
      if (currentReceiverID != null && currentReceiverID.Length > 0)
        fields[SENDERID] = new ValueString(currentReceiverID);

      // set replytomessageid
      Value messageID;
      // replytomessageid is taken from the messageid of the record being replied to, when it has
      // one.
      if (record.getReplyToRecord() != null)
      {
        record.getReplyToRecord().getFields().TryGetValue("messageid", out messageID);
        if (messageID != null)
          fields["replytomessageid"] = messageID;
      }

      // set messageid
      fields["messageid"] = new ValueString(
        DateFormatter.formatDateTime(DateTime.Now, "yyyyMMddHHmmss") + "-"
        + record.getRecordID());
      
      // format record for lowlevel-protocol
      IList<Record> recordList = highLevel.writeRecord(record);

      // messageid is the current local time as yyyyMMddHHmmss, a dash, and getRecordID(). A null
      // result is logged and dropped by sendRecordToExtern.
      return recordList;
    }

    /// <summary>
    /// The low level (e.g. tcp) calls this after a timeout to match an arriving.
    /// Aurelio record with an expected one. It may fail, currently it will, if the
    /// message has no Aurelio connection-id.
    /// </summary>
    public Record matchRecord(Record record)
    {
      //  matching eines neuen Records, Abgleich erfolgt ueber die Message-Id innerhalb
      //  von HighLevel-Protokoll
      //  bei Aufbau von verschiedenen Verbindungen muss eine andere Schnittstelle -
      //  Connection-Id als getMessageId dafuer genutzt werden

      Record matchedRecord = highLevel.matchRecord(record);

      // Ids are learnt from the incoming record, whose senderid field is then replaced with this
      // connection's senderID and which is tagged with this connection as its source.
      if (matchedRecord != null)
      {
        IDictionary<string, Value> fields = record.getFields();
        learnSenderIdAndReceiverIdFromReceivedRecord(record);

        // put our (current) senderID to the record
        fields[SENDERID] = new ValueString(senderID);

        // remember, we already handled this record in this connection (needed for loop detection)
        record.setSourceConnection(this);
      }

      return matchedRecord;
    }

    /// <summary>
    /// Non-empty ids that differ from the current ones replace them; missing or non-string values
    /// are ignored.
    /// </summary>
    private void learnSenderIdAndReceiverIdFromReceivedRecord(Record record)
    {
      IDictionary<string, Value> fields = record.getFields();

      Value senderID;
      fields.TryGetValue(SENDERID, out senderID);
      if (senderID is ValueString)
      {
        string senderid = ((ValueString)senderID).getVal();
        if (senderid != null 
            && senderid.Length > 0
            && !senderid.Equals(currentSenderID))
        {
          logger.Info("Dynamically reconfiguring senderID based on received data from '"
                      + currentSenderID + "' to '" + senderid + "'");
          currentSenderID = senderid;
        }
      }
      
      Value receiverID;
      fields.TryGetValue(RECEIVERID, out receiverID);
      
      if (receiverID is ValueString)
      {
        string receiverid = ((ValueString)receiverID).getVal();

        if (receiverid != null
            && receiverid.Length > 0
            && !receiverid.Equals(currentReceiverID))
        {
          logger.Info("Dynamically reconfiguring receiverID based on received data from '"
                      + currentReceiverID + "' to '" + receiverid + "'");
          currentReceiverID = receiverid;
        }
      }
    }

    public override void setSenderID(string senderID)
    {
      base.setSenderID(senderID);
      // Configuring an id resets the learnt value to it.
      currentSenderID = senderID;
    }

    public override void setReceiverID(string receiverID)
    {
      base.setReceiverID(receiverID);
      currentReceiverID = receiverID;
    }


    #region Properties for NVelocity et al

    /// <summary>
    /// Property wrappers over the getter/setter methods, used by NVelocity templates.
    /// </summary>
    public HighLevelProtocol HighLevelProtocol
    {
      get { return getHighLevelProtocol(); }
      set { setHighLevelProtocol(value); }
    }

    public override bool IsIdle
    {
      get { return isIdle(); }
    }

    public LowLevelProtocol LowLevelProtocol
    {
      get { return getLowLevelProtocol(); }
      set { setLowLevelProtocol(value); }
    }

    public override string ReceiverID
    {
      set { setReceiverID(value); }
    }

    public Record RecordToSend
    {
      get { return getRecordToSend(); }
    }

    public WaitableFlag SendQueueFlag
    {
      get { return getSendQueueFlag(); }
    }

    public int SendQueueLength
    {
      get { return getSendQueueLength(); }
    }

    public override string SenderID
    {
      set { setSenderID(value); }
    }

    #endregion

    /// <summary>
    /// Worker that calls processMessage in a loop until stopped.
    /// </summary>
    private class ConnectionThread : StoppableThread
    {
      private Connection connection;

      public ConnectionThread(Connection connection)
      {
        this.connection = connection;
      }


      protected override void onException(Exception e)
      {
        // Exceptions are logged with code AU-CO-E001.
        logger.Error(new LocalizedErrorMessage("AU-CO-E001","Caught unexpected exception", e));
      }

      protected override void onStart()
      {
        // Add the custom log4net MDC property for this thread.
        if (connection.senderID != null)
          log4net.MDC.Set(SENDERID, connection.senderID);

        logger.Info("Starting connection " + connection.senderID);
      }

      protected override void repeatUntilStop()
      {
        connection.processMessage();
      }

      protected override void onStop()
      {
        logger.Info("Stopping connection " + connection.senderID);

        // reset fails the queued client records first; the loop then handles the remaining
        // messages without waiting, since it checks Count before each call.
        connection.reset(); // delete left-over records

        // process remaining messages
        while (connection.incomingMessages.Count != 0)
          connection.processMessage();

        logger.Debug("Connection " + connection.senderID + " stopped");
      }
    }
  }
}
