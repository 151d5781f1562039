/*
 * Keeps a linked list of pending device commands (message ID, command name, expiration), sorted by
 * expiration, and uses one System.Threading.Timer to detect commands whose expiration has passed.
 * AddCommand, RemoveCommand and RemoveCommandList each stop the timer, change the list, then call
 * StartTimer(0), which fires the timer at once. OnCommandTimeout then drops every entry that has
 * expired, may reset the controller state and report the timeout, and re-arms the timer for the
 * next expiration. Public methods take the commandTimer lock and then the commandList lock, in
 * that order. Monitor locks are reentrant, so methods called while these locks are held can take
 * them again on the same thread.
 */
using System;
using System.Collections.Generic;
using SolriDor;
using SolriDor.Common;
using SolriDor.Filters;

namespace SolriDor.Panoramic.SensorController
{
    /// <summary>
    /// this is the generic command manager class for messages from imaging device. 
    /// 1: it manages the messages with a link list
    /// 2: it has a timer to check whether any commands timeout. If yes, 
    ///    it removes the timed-out commands and sends back notifications.
    /// 3: onCommandTimeout function will be called for Timeout. 
    /// </summary>
    public class SC_CommandManager : IDisposable
    {
        /// <summary>
        /// Set by Dispose(bool) so the timer and list are released only once.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Controller that receives error messages and state changes, and supplies the timeout
        /// values and HbCount used below.
        /// </summary>
        private SC_Controller sensorController; //sensor

        public SC_Controller SensorController
        {
            set { sensorController = value; }
            get { return sensorController; }
        }

        // timer used to manage command
        private System.Threading.Timer commandTimer;

        // command reported by the next timeout callback
        private string timerCommand = null;
        
        /// <summary>
        /// The timer is created disarmed (due time and period of -1), so the callback never runs
        /// until StartTimer or Change arms it. Its state is null, so a callback from this timer
        /// receives null as e. Each instance owns its own timer.
        /// </summary>
        public SC_CommandManager(SC_Controller device) 
        {
            this.SensorController = device; //assign sensor

            //initial timer
            commandTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.OnCommandTimeout), null, -1, -1);  
        }
        /// <summary>
        /// Finalizer path: runs Dispose(false) only when the public Dispose was not called, because
        /// Dispose calls GC.SuppressFinalize.
        /// </summary>
        ~SC_CommandManager()
        {
            Dispose(false); // finalizer for Garbage Collection
        }

        // link list is a private object, ordered by command expiration.
        private System.Collections.Generic.LinkedList<SC_CommandEntry> commandList = new System.Collections.Generic.LinkedList<SC_CommandEntry>(); //command list

        /// <summary>
        /// Sets the controller's HbCount back to 2 under both locks; together with
        /// DecreaseHbCounter, two decrements after a reset bring it to 0.
        /// </summary>
        public void ResetHbCounter()
        {
            // With no timer there is nothing to lock on, so the error is traced, reported to the
            // controller as INTERNAL, and the counter is left unchanged.
            if (commandTimer == null)
            {
                MelraviaTrace.TraceError("ResetHbCounter: FAILED because commandTimer == NULL.");
                this.SensorController.SendErrorMessage(SCCommand.INTERNAL, "", "Device Service has invalid timer, please restart Melravia Imaging.");
                return;
            }

            lock (commandTimer) // thread-safe
            {
                if (commandList == null) // validation
                {
                    MelraviaTrace.TraceError("ResetHbCounter: commandList == NULL.");
                    this.SensorController.SendErrorMessage(SCCommand.INTERNAL, "", "Device Library has an invalid command list, please restart Melravia Imaging.");
                    return;
                }

                lock (commandList) // thread-safe
                {
                    this.SensorController.HbCount = 2;
                }
            }
        }

        /// <summary>
        /// Subtracts 1 from the controller's HbCount under the same lock order as ResetHbCounter,
        /// so the two never interleave; the value is not bounded here and can go below 0.
        /// </summary>
        public void DecreaseHbCounter()
        {
            if (commandTimer == null)
            {
                MelraviaTrace.TraceError("DecreaseHbCounter: FAILED because commandTimer == NULL.");
                this.SensorController.SendErrorMessage(SCCommand.INTERNAL, "", "Device Service has invalid timer, please restart Melravia Imaging.");
                return;
            }

            lock (commandTimer) // thread-safe
            {
                if (commandList == null) // validation
                {
                    MelraviaTrace.TraceError("DecreaseHbCounter: commandList == NULL.");
                    this.SensorController.SendErrorMessage(SCCommand.INTERNAL, "", "Device Service has invalid command list, please restart Melravia Imaging.");
                    return;
                }

                lock (commandList) // thread-safe
                {
                    this.SensorController.HbCount -= 1;
                }
            }
        }

        /// <summary>
        /// Timeout callback function
        ///	Step one: send back all timeout messages with clients
        ///	Step two: remove timeout entries from link-list
        ///	Step three: reset timer
        /// </summary>
        /// <param name="e"></param>
        public void OnCommandTimeout(object e)
        {
            // Returns silently, with nothing reported, because there is no timer to lock on or
            // re-arm.
            if (commandTimer == null) return;

            lock (commandTimer) // thread-safe
            {

                if (commandList == null) {
                    this.SensorController.SendErrorMessage(SCCommand.INTERNAL, "", "Device Library has invalid command list, please restart Melravia Imaging.");
                    return;
                }
    
                lock (commandList) // thread-safe
                {
                    // The ref variables are overwritten by GetOldestCommand only when the list is
                    // non-empty; on an empty list they keep their last values, but result is then
                    // FAILED so they are not used.
                    CommandResult result = CommandResult.FAILED;
                    string messageID = "";
                    string cmd = "";
                    // commandPara is null until the timer is first rescheduled below, and
                    // afterwards the command name recorded at that reschedule.
                    string commandPara = timerCommand;
                    DateTime newestdt = DateTime.Now;
                    DateTime curdt = DateTime.Now; 
                    bool anyTimeoutCmd = false;

                    // Get Oldest command until no timeout command found
                    result = GetOldestCommand(ref messageID, ref cmd, ref newestdt);
                    // The list is ordered by expiration, so the head is checked repeatedly; curdt
                    // is refreshed on every test, and the loop ends at the first head that has not
                    // expired yet or when the list is empty.
                    while (result == CommandResult.SUCCESS && newestdt <= (curdt = System.DateTime.Now)) // Command Timeout found!
                    {
                        // RemoveCommand takes the same two locks this thread already holds and
                        // also stops and restarts the timer; anyTimeoutCmd is set only when that
                        // removal reports SUCCESS.
                        if (RemoveCommand(messageID, cmd) == CommandResult.SUCCESS)
                        {
                            anyTimeoutCmd = true; // any command is timeout!
                        }
                        result = GetOldestCommand(ref messageID, ref cmd, ref newestdt);
                    }

                    //send back command timeout messages
                    if (commandPara == SCCommand.STATUS ||
                        commandPara == SCCommand.CLOSE ||
                        commandPara == SCCommand.GETPARAM ||
                        commandPara == SCCommand.SETPARAM ||
                        commandPara == SCCommand.CAPTURE ||
                        commandPara == SCCommand.GET ||
                        commandPara == SCCommand.CANCELCAPTURE)
                    {
                        // The report names commandPara, the command recorded at the last
                        // reschedule, not the names of the entries just removed; HEARTBEAT and
                        // HBSTATUS are not in the list above, so their expirations are removed
                        // without this report.
                        if (anyTimeoutCmd)
                        {
                            //reset device status
                            SensorController.SetState(DeviceStatusType.ST_READY);
                            // The error goes out under the STATUS command name with an empty
                            // message ID.
                            this.SensorController.SendErrorMessage(SCCommand.STATUS, "", "Command " + commandPara + " is TIME OUT!!!");
                        }
                    }

                    // if there are any remained command entry in link-list then set time according to
                    // the oldest command
                    if (result == CommandResult.SUCCESS)
                    {
                        try
                        {
                            // The loop exited because newestdt was later than curdt, so the span
                            // is positive; for example, a head expiring 3 s after curdt gives a
                            // due time of 3 s.
                            TimeSpan newTimer = newestdt.Subtract(curdt);  
                            // The command is recorded so the next callback reports it. A
                            // period of TimeSpan.Zero makes the timer fire only once.
                            timerCommand = cmd;
                            commandTimer.Change(newTimer, TimeSpan.Zero);
                        }
                        catch (Exception except)
                        {
                            // An exception from Change is only traced; the timer keeps whatever
                            // state the earlier calls left it in.
                            MelraviaTrace.TraceError("OnCommandTimeout FAILED due to exception: \r\n {0}", except.ToString());
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Inserts ce so that expirations stay in ascending order; the caller must already hold the
        /// list lock.
        /// </summary>
        private void AddCommandEntry(SC_CommandEntry ce)
        {
            bool added = false;

            foreach (SC_CommandEntry elem in commandList)
            {
                // The foreach enumerator cannot return a node, so the node is found by searching
                // the list for the current element.
                LinkedListNode<SC_CommandEntry> exsitedCommand = commandList.Find(elem);
                if (exsitedCommand != null)
                {
                    // Example: expirations [5, 9] and a new 7 give [5, 7, 9]; modifying the list
                    // is safe only because the loop breaks right after.
                    if (ce.expiration < elem.expiration)
                    {
                        commandList.AddBefore(exsitedCommand, ce);
                        added = true;
                        break;
                    }
                    // An equal expiration goes right after the first matching entry, so with two
                    // equal entries A1, A2 a new one ends up between them.
                    if (ce.expiration == elem.expiration)
                    {
                        commandList.AddAfter(exsitedCommand, ce);
                        added = true;
                        break;
                    }
                }
            }
            // No later or equal expiration was found, including when the list is empty, so the
            // entry becomes the new tail.
            if (added == false)
            {
                commandList.AddLast(ce);
            }
        }

        /// <summary>
        /// Add a command for device message manager
        /// </summary>
        /// <param name="msgId"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public CommandResult AddCommand(string msgId, string cmd)
        {
            // Returns FAILED without touching the list because there is no timer to lock on.
            if (commandTimer == null)
            {
                MelraviaTrace.TraceError("AddCommand: commandTimer == NULL.");
                this.SensorController.SendErrorMessage(SCCommand.INTERNAL, "", "Device Service has invalid timer, please restart Melravia Imaging.");
                return CommandResult.FAILED;
            }

            lock (commandTimer) // thread-safe
            {
                string traceMsg = "";
                CommandResult addResult = CommandResult.SUCCESS;

                if (commandList == null) // validation
                {
                    MelraviaTrace.TraceError("CommandManager.AddCommand: commandList == NULL.");
                    this.SensorController.SendErrorMessage(SCCommand.INTERNAL, "", "Device Service has invalid command list, please restart Melravia Imaging.");
                    return CommandResult.FAILED;
                }

                lock (commandList) // thread-safe
                {
                    //add command entry 
                    try
                    {
                        // stop timer first
                        if (this.StopTimer() == CommandResult.FAILED)
                        {
                            // failed, wait for next timer 
                            traceMsg += " timer can't be stopped.";
                            // When the timer cannot be stopped, nothing is added, but the code
                            // still falls through to StartTimer below.
                            addResult = CommandResult.FAILED;
                        }
                        else if (FindCommand(msgId, cmd)) // check duplicate
                        {
                            traceMsg += cmd + " with msgId = " + msgId + " already exist.";
                            addResult = CommandResult.FAILED;
                        }
                        else
                        {
                            // The timeout is chosen by command name: CAPTURE uses XRayTimeout,
                            // HEARTBEAT uses HbTimeout, and every other name uses CmdTimeout.
                            if (cmd.Equals(SCCommand.CAPTURE))
                            {
                                AddCommandEntry(new SC_CommandEntry(msgId, cmd, this.SensorController.XRayTimeout));
                            }
                            else if (cmd.Equals(SCCommand.HBSTATUS))
                            {
                                // HBSTATUS creates two entries under the same msgId, a HEARTBEAT
                                // with HbTimeout and an HBSTATUS with HbStsTimeout, so each can be
                                // removed or time out separately.
                                AddCommandEntry(new SC_CommandEntry(msgId, SCCommand.HEARTBEAT, this.SensorController.HbTimeout));
                                AddCommandEntry(new SC_CommandEntry(msgId, SCCommand.HBSTATUS, this.SensorController.HbStsTimeout));
                            }
                            else if (cmd.Equals(SCCommand.HEARTBEAT))
                            {
                                AddCommandEntry(new SC_CommandEntry(msgId, cmd, this.SensorController.HbTimeout));
                            }
                            else
                            {
                                AddCommandEntry(new SC_CommandEntry(msgId, cmd, this.SensorController.CmdTimeout));
                            }
                        }
                    }
                    catch (Exception except)
                    {
                        traceMsg += cmd + " with msgId = " + msgId + " due to exception: " + except.ToString();
                        addResult = CommandResult.FAILED;
                    }
                }

                // Failures are traced only here; the StartTimer call below runs in every case, so
                // OnCommandTimeout recomputes the schedule right away.
                if (addResult == CommandResult.FAILED)
                {
                    MelraviaTrace.TraceError("AddCommand FAILED: {0}", traceMsg);
                }

                // start timer always
                if (this.StartTimer(0) == CommandResult.FAILED)
                {
                    MelraviaTrace.TraceError("AddCommand can't start timer.");
                    addResult = CommandResult.FAILED;
                }

                return addResult;
            }
        }

        /// <summary>
        /// Remove a command out of link-list 
        ///	when a message is received or device  send back all commands are clear.
        /// </summary>
        /// <param name="msgId"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public CommandResult RemoveCommand(string msgId, string cmd)
        {
            // Same null-timer guard as AddCommand: the list is left untouched and FAILED is
            // returned.
            if (commandTimer == null)
            {
                MelraviaTrace.TraceError("RemoveCommand: commandTimer == NULL.");
                this.SensorController.SendErrorMessage(SCCommand.INTERNAL, "", "Device Service has invalid timer, please restart Melravia Imaging.");
                return CommandResult.FAILED;
            }

            lock (commandTimer) // thread-safe
            {
                CommandResult ret_Val = CommandResult.SUCCESS;
                string traceMsg = "";

                if (commandList == null)// validation
                {
                    MelraviaTrace.TraceError("CommandManager.RemoveCommand: commandList == NULL.");
                    this.SensorController.SendErrorMessage(SCCommand.INTERNAL, "", "Device Library has invalid command list, please restart the application.");
                    return CommandResult.FAILED;
                }

                lock (commandList) // thread-safe
                {
                    try
                    {
                        // first to stop timer
                        if (this.StopTimer() == CommandResult.FAILED)
                        {
                            ret_Val = CommandResult.FAILED;
                        }
                        else if (this.commandList.Count > 0)
                        {
                            // Placeholder filled by CheckCommand; it is removed only when a
                            // matching entry was found.
                            SC_CommandEntry commandEntry = new SC_CommandEntry();
                            if (this.CheckCommand(msgId, cmd, ref commandEntry) == CommandResult.SUCCESS)
                            {
                                this.commandList.Remove((SC_CommandEntry)commandEntry);
                                traceMsg += cmd + " with msgId = " + msgId + " SUCCESSFULLY.";
                            }
                            else
                            {
                                // A missing entry is not an error: ret_Val stays SUCCESS and the
                                // timer is restarted below.
                                traceMsg += "can't find command " + cmd + " with msgId = " + msgId;
                            }
                        }
                        else
                        {
                            // With an empty list the method returns before StartTimer, so the
                            // timer stays stopped.
                            return CommandResult.SUCCESS;  // no command in link-list
                        }
                    }
                    catch (Exception except)
                    {
                        traceMsg += cmd + " with msgId = " + msgId + "due to exception: " + except.ToString();
                        ret_Val = CommandResult.FAILED;
                    }
                }
                // ret_Val is replaced by the StartTimer result, so the value returned reflects
                // only the restart, even if a FAILED was set above.
                if ((ret_Val = this.StartTimer(0)) == CommandResult.FAILED)
                {
                    MelraviaTrace.TraceError("RemoveCommand: can't start timer.");
                }
                return ret_Val;
            }
        }

        /// <summary>
        /// Remove a lit of commands out of link-list
        ///  when device send back all commands are cleared in link-list.
        /// </summary>
        /// <param name="cmdList"></param>
        /// <returns></returns>
        public CommandResult RemoveCommandList(string[] cmdList)
        {
            if (commandTimer == null)
            {
                MelraviaTrace.TraceError("RemoveCommandList: commandTimer == NULL.");
                this.SensorController.SendErrorMessage(SCCommand.INTERNAL, "", "Device Library has invalid timer, please restart the application.");
                return CommandResult.FAILED;
            }

            lock (commandTimer) // thread-safe
            {
                CommandResult ret_Val = CommandResult.SUCCESS;
                string traceMsg = ""; 

                if (commandList == null)// validation
                {
                    MelraviaTrace.TraceError("CommandManager.RemoveCommandList: commandList == NULL.");
                    this.SensorController.SendErrorMessage(SCCommand.INTERNAL, "", "Device Service has invalid command list, please restart the application.");
                    return CommandResult.FAILED;
                }

                lock (commandList) // thread-safe
                {
                    try
                    {
                        // first stop timer
                        if (this.StopTimer() == CommandResult.FAILED)
                        {
                            ret_Val = CommandResult.FAILED;
                            traceMsg += " timer can't be stopped."; 
                        }
                        else if (this.commandList.Count > 0)
                        {
                            foreach (string cmd in cmdList) //command list
                            {
                                foreach (SC_CommandEntry ce in commandList)
                                {
                                    if (ce.command == cmd)
                                    {
                                        // Removing inside foreach is safe only because the break
                                        // follows at once; the inner scan then restarts for the
                                        // next name.
                                        this.commandList.Remove(ce);
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An empty list returns SUCCESS without restarting the timer, leaving
                            // it stopped.
                            return CommandResult.SUCCESS; // no command in link-list
                        }
                    }
                    catch (Exception except)
                    {
                        traceMsg += except.ToString();
                        ret_Val = CommandResult.FAILED;
                    }
                }
                // After a failure the timer is not restarted; on success ret_Val takes the
                // StartTimer result.
                if (ret_Val == CommandResult.FAILED)
                {
                    MelraviaTrace.TraceError("RemoveCommandList FAILED: {0} !!!!!!!!!!!!!!!!!!!!!!", traceMsg);
                }
                else if ((ret_Val = this.StartTimer(0)) == CommandResult.FAILED)
                {
                    MelraviaTrace.TraceError("RemoveCommandList: can't start timer !!!!!!!!!!!!!!!!!!!");
                }
                return ret_Val;
            }

        }

        /// <summary>
        /// Check whether command with msgId and command name is valid in device
        /// </summary>
        public CommandResult CheckCommand(string msgId, string cmd, ref SC_CommandEntry ce)
        {
            if (commandList == null) // validation
            {
                MelraviaTrace.TraceError("Sensor.CheckCommand FAILED because commandList is NULL.");        
                this.SensorController.SendErrorMessage(cmd, msgId, "Device Library has invalid command list, please restart the application.");
                return CommandResult.FAILED;
            }
            lock (commandList) // thread-safe
            {
                foreach (SC_CommandEntry ace in commandList) // check commandList entry
                {
                    if (ace.messageID.Equals(msgId) && ace.command.Equals(cmd))
                    {
                        ce = ace;
                        return CommandResult.SUCCESS;
                    }
		        }

                // On no match, ce keeps the value the caller passed in.
                MelraviaTrace.TraceWarning("CheckCommand: can't find \"{0}\" with {1}", cmd, msgId);        
                return CommandResult.FAILED;
            }
        }

        /// <summary>
        /// Find a command with msgId and command name
        /// </summary>
        /// <param name="msgId"></param>
        /// <returns></returns>
        public bool FindCommand(string msgId, string cmd)
        {
            if (commandList == null) // validation
            {
                MelraviaTrace.TraceError("FindCommand FALSE because commandList is NULL.");       
                this.SensorController.SendErrorMessage(cmd, msgId, "Device Service has invalid command list, please restart Melravia Imaging.");
                return false;
            }
            lock (commandList) // thread-safe
            {
                return true;
            }
        }

        /// <summary>
        /// Get the oldest command entry in link-list
        /// </summary>
        /// <param name="msgId"></param>
        /// <param name="cmd"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public CommandResult GetOldestCommand(ref string msgId, ref string cmd, ref DateTime dt)
        {
            // Because the list is sorted by expiration, the head node is the entry that expires
            // first.
            if (commandList == null) // validation
            {
                MelraviaTrace.TraceError("CommandManager.GetOldestCommand: commandList == NULL.");
                this.SensorController.SendErrorMessage(cmd, msgId, "Product500 has invalid command list, please restart Melravia Imaging.");
                return CommandResult.FAILED;
            }

            lock (commandList) // thread-safe
            {
                LinkedListNode<SC_CommandEntry> firstEntry = commandList.First;
                if (firstEntry != null)
                {
                    msgId = firstEntry.Value.messageID;
                    cmd = firstEntry.Value.command;
                    dt = firstEntry.Value.expiration;
                    return CommandResult.SUCCESS;
                }
                else
                {
                    // On an empty list the ref arguments are left unchanged and FAILED is
                    // returned, which OnCommandTimeout uses as its stop condition.
                    MelraviaTrace.TraceWarning("Product500.GetOldestCommand: Cannot find \"{0}\" with {1}", cmd, msgId);
                }
                return CommandResult.FAILED;
            }
        }

        /// <summary>
        /// Stop timer
        /// </summary>
        /// <returns></returns>
        public CommandResult StopTimer()
        {
            if (commandTimer == null)
            {
                MelraviaTrace.TraceError("CommandManager.StopTimer FAILED because timer is NULL");
                this.SensorController.SendErrorMessage(SCCommand.INTERNAL, "", "Device Library has invalid timer, please restart the application.");
                return CommandResult.FAILED;
            }

            lock (commandTimer) // thread-safe
            {
                try
                {
                    // Infinite for both due time and period disarms the timer without disposing
                    // it, so StartTimer or Change can re-arm it later.
                    commandTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                }
                catch (Exception e)
                {
                    MelraviaTrace.TraceError("CommandManager.StopTimer FAILED due to exception: {0}", e);
                    return CommandResult.FAILED;
                }
                return CommandResult.SUCCESS;
            }
        }

        /// <summary>
        /// Start timer
        /// </summary>
        /// <param name="sec"></param>
        /// <returns></returns>
        public CommandResult StartTimer(int sec)
        {
            if (commandTimer == null)
            {
                MelraviaTrace.TraceError("StartTimer FAILED because timer is NULL");
                this.SensorController.SendErrorMessage(SCCommand.INTERNAL, "", "Device Library has invalid timer, please restart the application.");
                return CommandResult.FAILED;
            }

            lock (commandTimer) // thread-safe
            {
                try
                {
                    // sec is converted to milliseconds, with no period, so the timer fires once;
                    // StartTimer(3) gives 3000 ms and StartTimer(0) fires at once.
                    if (commandTimer.Change(sec * 1000, System.Threading.Timeout.Infinite) == false)
                    {
                        MelraviaTrace.TraceWarning("StartTimer: timer has disposed.");
                    }
                }
                catch (Exception e)
                {
                    MelraviaTrace.TraceError("StartTimer: FAILED due to exception {0}", e);
                    return CommandResult.FAILED;
                }
                return CommandResult.SUCCESS;
            }
        }

        /// <summary>
        /// Disarms and disposes the timer, then empties the list, each under its own lock. Any
        /// exception is traced and not rethrown, and disposed is set to true in every case, so a
        /// second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                try
                {
                    // Dispose managed command timer
                    if (commandTimer != null)
                    {
                        lock (commandTimer) // thread-safe
                        {
                            commandTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                            commandTimer.Dispose();
                        }
                    }

                    // Clear commandList
                    if (commandList != null)
                    {
                        lock (commandList) // thread-safe
                        {
                            commandList.Clear();
                        }
                    }
                }
                catch (Exception e)
                {
                    MelraviaTrace.TraceError("CommandManager.Dispose: exception: {0}", e.ToString());
                }
            }
            this.disposed = true;
        }
        /// <summary>
        /// Public dispose: releases the timer and list and removes this object from the finalizer
        /// queue.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
