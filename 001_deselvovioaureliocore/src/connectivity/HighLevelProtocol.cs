using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.connectivity.highlevel;

namespace de.selvovio.aurelio.core.connectivity{
    /// <summary>
    /// HL protocol performs data and record translations from and to HL codes. They contain translative and configuration information.
    /// They are bundled with the device driver.
    /// 
    /// A HL protocol works in two operation modes as specified by a mode flag. The flag indicates the connection state. Initially set to offline.
    /// Setting this flag to online is done by the Messenger based on the current connection state. 

    /// 1. Receive mode	Online and not involved in sending any message.
    /// The HL Protocol will be called with a low level message and is expected to return a record or null in case of a acknowledgement.
    /// Based on the message received the HL protocol has to formulate a response.

    /// 2. Send mode	Online and currently a HL message is sent.
    /// To send a message ( sendRecord ) it is necessary to set the HL protocol in send mode.
    /// Based on the low level acknowledgement received the HL protocol will then respond in order to proceed with the communication.
    /// </summary>
    public interface HighLevelProtocol{

        /// <summary>
        /// Matches a raw record to an record datatype and performs necessary conversions
        /// from device protocol encoding to internal format
        /// </summary>
        /// <param name="record">the received, hopefully complete record</param>
        /// <returns>the matched record or null</returns>
        Record matchRecord(Record record);

        /// <summary>
        /// Writes a record and transform extern format to intern format.
        /// Hint for developper: The record needs to be completed by the low level as well.
        /// It may be advantageous to complete the record in the high level code.
        /// </summary>
        /// <param name="record">the record to write</param>
        IList<Record> writeRecord(Record record);

        /// <summary> returns true if the record with the indicated name is supported
        /// by this protocol
        /// 
        /// </summary>
        /// <param name="recordName">the name of the record to check
        /// 
        /// </param>
        /// <returns> true if the record with the indicated name is supported
        /// by this protocol
        /// 
        /// </returns>
        bool isRecordSupported(System.String recordName);

        /// <summary> returns true, if the record i supported but optional should be
        /// sent eg. scgenxx
        /// 
        /// </summary>
        /// <param name="record">Record to check
        /// 
        /// </param>
        /// <returns> true if the record should be sent but is optional
        /// 
        /// </returns>
        bool isRecordOptional(Record record);

        /// <summary>
        /// Returns true, if the record with the indicated name is supported
        /// but optional should be sent eg. scgenxx
        /// </summary>
        /// <param name="recordName">Name of the record to check
        /// 
        /// </param>
        /// <returns>
        /// true if the record should be sent but is optional
        /// </returns>
        bool isRecordOptional(System.String recordName);

        /// <summary>
        /// Returns true, if the record should be a poll record
        /// </summary>
        /// <param name="record">Record to check</param>
        /// <returns>true if the record should be sent but is poll type</returns>
        bool isRecordPoll(Record record);

        /// <summary>
        /// Returns true, the record mae with indicated name should be a poll record
        /// </summary>
        /// <param name="recordName">Name of the record to check</param>
        /// <returns>true if the record should be sent but is poll type</returns>
        bool isRecordPoll(System.String recordName);

        /// <summary>
        /// Returns true, the the startup flag of the record is set
        /// </summary>
        /// <param name="record">Record to check</param>
        /// <returns>
        /// true, if startup flag is set true
        /// </returns>
        bool isRecordStartUp(Record record);

        /// <summary>
        /// Returns true, the the startup flag of the record identified by name is set
        /// </summary>
        /// <param name="recordName">Name of record to check</param>
        /// <returns>true, if startup flag is set true</returns>
        bool isRecordStartUp(System.String recordName);

        /// <summary>
        /// Returns true, the the repeatPoll flag of the record is set
        /// </summary>
        /// <param name="record">Record to check</param>
        /// <returns>
        /// true, if repeatPoll flag is set true
        /// </returns>
        bool isRecordRepeatPoll(Record record);

        /// <summary>
        /// Returns true, the the repeatPoll flag of the record is set
        /// </summary>
        /// <param name="recordName">Name of the record to check</param>
        /// <returns>true, if repeatPoll flag is set true</returns>
        bool isRecordRepeatPoll(System.String recordName);

        /// <summary>
        /// Returns an instance of a startup record to be sent.
        /// </summary>
        /// <returns> an instance startup record</returns>
        Record getStartupRecord();

        /// <summary>
        /// Returns all records that where to be used for polling.
        /// </summary>
        /// <returns>all records that where to be used for polling. Choosing and generating a record is completly left to the caller</returns>
        IList<Record> getPollRecords();

        /// <summary>
        /// Establishes the scope for the protocol
        /// </summary>
        /// <param name="scope"> the scope
        /// 
        /// </param>
        void setScope(Scope scope);

        /// <summary>
        /// Registers a translation for one field name.
        /// </summary>
        void addTranslation(String fieldName, Translation t);
    }
}
