/*
 * Tracks commands sent to a Product500Device that are waiting for a reply. Each is an entry with a
 * message id, command name and expiration time, held in a linked list kept in ascending expiration
 * order. One System.Threading.Timer drives the timeouts: AddCommand and the remove methods stop
 * it, change the list and, unless they return early, restart it with zero delay. OnCommandTimeout
 * then runs at once, drops every entry whose expiration has passed, reports a timeout for ordinary
 * commands and re-arms a fresh timer for the new head. The add, remove, heartbeat and callback
 * methods lock the timer object and then the list, and Dispose drops the timer, after which the
 * timer-using methods stop at their null checks.
 */
using System;
using Product500Command = SolriDor.Panoramic.SensorController.SCCommand;
using System.Data.SqlTypes;
using SolriDor.Common;
using SolriDor.Filters;
using System.Timers;
using System.Threading;
using System.Collections.Generic;

namespace SolriDor.Product500
{
    /// <summary>
    /// Summary description for CommandManager.
    /// </summary>
    public class Product500CommandManager : IDisposable
    {
        private bool disposed = false;

        /// <summary>
        /// Pending commands sorted by expiration, earliest first; GetOldestCommand and the timeout
        /// callback rely on the head being the next entry to expire. Entries are added only through
        /// AddCommandEntry, which keeps that order.
        /// </summary>
        private LinkedList<Product500CommandEntry> commandList = new LinkedList<Product500CommandEntry>();
        /// <summary>
        /// Must be set before any method runs, since the error paths and the timeout lookups call
        /// into it without a null check.
        /// </summary>
        private Product500Device myProduct500 = null;
        /// <summary>
        /// One timer per instance, created by the constructor. Disposing the instance sets it to
        /// null.
        /// </summary>
        private System.Threading.Timer commandTimer;

        public Product500Device MyProduct500
        {
            get { return myProduct500; }
            set { myProduct500 = value; }
        }

        public Product500CommandManager(Product500Device device)
        {
            MyProduct500 = device;
            // Created disarmed and with null state, so its first callback, triggered by a later
            // StartTimer(0), sees a null command name and reports no timeout.
            commandTimer = new System.Threading.Timer(new TimerCallback(OnCommandTimeout), null, Timeout.Infinite, Timeout.Infinite);
        }

        ~Product500CommandManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// Sets the device heartbeat counter back to 2 under both locks, so the change is
        /// serialized with the list and timer operations. DecreaseHbCounter lowers it by one; for
        /// example, a reset followed by two decreases gives 0.
        /// </summary>
        public void ResetHbCounter()
        {
            if (commandTimer == null)
            {
                MelraviaTrace.TraceError("ResetHbCounter: FAILED because commandTimer == NULL.");
                MyProduct500.SendErrorMessage(Product500Command.INTERNAL, "", "Device Service has invalid timer, please restart Melravia Imaging.");
                return;
            }

            // Every method that takes both locks takes the timer first and the list second. Calls
            // made from inside the callback re-enter locks already held, which Monitor allows on
            // the same thread.
            lock (commandTimer)
            {
                if (commandList == null)
                {
                    MelraviaTrace.TraceError("ResetHbCounter: commandList == NULL.");
                    MyProduct500.SendErrorMessage(Product500Command.INTERNAL, "", "Device Library has an invalid command list, please restart Melravia Imaging.");
                    return;
                }

                lock (commandList)
                {
                    MyProduct500.HbCount = 2;
                }
            }
        }

		public void DecreaseHbCounter()
		{
			if (commandTimer == null)
            {
				MelraviaTrace.TraceError("DecreaseHbCounter: FAILED because commandTimer == NULL.");
                MyProduct500.SendErrorMessage(Product500Command.INTERNAL, "", "Device Service has invalid timer, please restart Melravia Imaging.");
				return;
			}

			lock(commandTimer)
            {
				if (commandList == null)
                {
					MelraviaTrace.TraceError("DecreaseHbCounter: commandList == NULL.");
                    MyProduct500.SendErrorMessage(Product500Command.INTERNAL, "", "Device Service has invalid command list, please restart Melravia Imaging.");
					return;
				}

                lock(commandList)
                {
                    // There is no lower bound, so repeated calls keep decreasing past zero.
                    MyProduct500.HbCount--;
                }
			}
		}

        /// <summary>
        /// Timer callback. Its argument e is the state given when the timer was created: null for
        /// the constructor's timer, and the name of the head command for timers made further down.
        /// </summary>
        public void OnCommandTimeout(Object e)
        {
            if (commandTimer == null)
            {
                return;
            }

            lock (commandTimer)
            {
                if (commandList == null)
                {
                    MyProduct500.SendErrorMessage(Product500Command.INTERNAL, "", "Device Library has invalid command list, please restart Melravia Imaging.");
                    return;
                }

                lock (commandList)
                {
                    CommandResult ret = CommandResult.Failure;
                    string msgId = "";
                    string cmd = "";
                    string timeoutcmd = string.Empty;
                    DateTime expiration = DateTime.Now;	// the oldest expiration time
                    DateTime now = DateTime.Now;
                    Boolean bCommandTimeout = false;

                    // retrieve ALL expired commands 
                    ret = GetOldestCommand(ref msgId, ref cmd, ref expiration);
                    // Removes entries from the head while their expiration is not later than the
                    // current time, re-reading the clock on each test. For heads due at now-2s,
                    // now-1s and now+3s, two are removed and the loop stops holding now+3s. Each
                    // RemoveCommand call here re-enters the held locks and re-arms the current
                    // timer at zero.
                    while (ret == CommandResult.Success && expiration <= (now = DateTime.Now))
                    {
                        if (RemoveCommand(msgId, cmd) == CommandResult.Success)
                        {
                            bCommandTimeout = true;
                        }
                        ret = GetOldestCommand(ref msgId, ref cmd, ref expiration);
                    }

                    // A cast, so the state must be null or a string, and every timer in this class
                    // is given one of those.
                    timeoutcmd = (string)e;
                    // The message is sent only for these seven commands, and only if this pass
                    // removed at least one entry; heartbeat entries and a null state send nothing.
                    // The name reported is the one stored in the timer, which was the head when
                    // that timer was armed.
                    if ((timeoutcmd == Product500Command.STATUS) || (timeoutcmd == Product500Command.CLOSE) || (timeoutcmd == Product500Command.GETPARAM) || (timeoutcmd == Product500Command.SETPARAM) || (timeoutcmd == Product500Command.CAPTURE) || (timeoutcmd == Product500Command.GET) || (timeoutcmd == Product500Command.CANCELCAPTURE))
                    {
                        if (bCommandTimeout)
                        {
                            MyProduct500.SendErrorMessage(Product500Command.STATUS, "", "Command " + timeoutcmd + " is TIME OUT!!!");
                        }
                    }

                    
                    // restart the timer for the next command timeout if existed
                    if (ret == CommandResult.Success) 
                    {
                        // Reached only when the list still has a head, whose expiration is later
                        // than now because the loop stopped on it. For example, a head due at
                        // 10:00:05.000 with now at 10:00:03.500 gives a ts of 1.5 seconds.
                        try
                        {
                            TimeSpan ts = expiration.Subtract(now);
                            System.Threading.Timer oldTimer = commandTimer;

                            // A new timer is built because a timer's state is fixed at
                            // construction. It starts disarmed, the old one is disposed, and then
                            // the new one is armed to fire once (period zero) with the head's
                            // command as state, which becomes e on the next callback.
                            commandTimer = new System.Threading.Timer(new TimerCallback(OnCommandTimeout), cmd, Timeout.Infinite, Timeout.Infinite);
                            oldTimer.Dispose();
                            commandTimer.Change(ts, TimeSpan.Zero);

                            MelraviaTrace.TraceInformation("OnCommandTimeout: {0} with new timer will expire at {1}.", cmd, (System.DateTime.Now).Add(ts).ToString());

                        }
                        catch (Exception ex)
                        {
                            MelraviaTrace.TraceError("OnCommandTimeout FAILED due to exception: \r\n {0}", ex.ToString());
                        }
                    }


                }
            }

        }

        /// <summary>
        /// Insert one command entry to command list
        /// Ascending order
        /// </summary>
        private void AddCommandEntry(Product500CommandEntry ce)
        {
            // Walks from the head and inserts the new entry before the first one that expires
            // later; on an equal expiration it goes right after that entry. For expirations 10, 20
            // and 30, a new 25 goes before 30 and a new 20 goes after the existing 20. If no entry
            // is later or equal, the new one is appended.
            Boolean bAdded = false;
            foreach (Product500CommandEntry c in commandList)
            {
                // Find returns the first node whose value equals c under that type's equality.
                LinkedListNode<Product500CommandEntry> node = commandList.Find(c);
                if (node != null)
                {
                    if (ce.expiration < c.expiration)
                    {
                        commandList.AddBefore(node, ce);
                        bAdded = true;
                        // Breaking right after the insert ends the foreach before its enumerator
                        // sees the changed list, which LinkedList enumeration rejects.
                        break;
                    }
                    else if (ce.expiration == c.expiration)
                    {
                        commandList.AddAfter(node, ce);
                        bAdded = true;
                        break;
                    }
                }
            }

            if (!bAdded)
            {
                commandList.AddLast(ce);
            }
        }

        /// <summary>
        /// Registers a pending reply keyed by message id and command. It returns Failure if the
        /// timer can't be stopped, the pair is already listed, an exception occurs or the restart
        /// fails. The pair check is exact, so the same command under another msgId is accepted.
        /// </summary>
        public CommandResult AddCommand(string msgId, string cmd)
        {
            string reason = "";
            CommandResult ret = CommandResult.Success;

            if (commandTimer == null)
            {
                MelraviaTrace.TraceError("AddCommand: commandTimer == NULL.");
                MyProduct500.SendErrorMessage(Product500Command.INTERNAL, "", "Device Service has invalid timer, please restart Melravia Imaging.");
                return CommandResult.Failure;
            }

            lock (commandTimer)
            {
                if (commandList == null)
                {
                    MelraviaTrace.TraceError("CommandManager.AddCommand: commandList == NULL.");
                    MyProduct500.SendErrorMessage(Product500Command.INTERNAL, "", "Device Service has invalid command list, please restart Melravia Imaging.");
                    return CommandResult.Failure;
                }

                lock (commandList)
                {
                    try
                    {
                        // Stopping first keeps the callback from running against a half-changed
                        // list; the StartTimer(0) below then makes it recompute the next
                        // expiration from the new head.
                        if (StopTimer() == CommandResult.Failure)
                        {
                            reason = " timer can't be stopped.";
                            ret = CommandResult.Failure;
                        }
                        else if (FindCommand(msgId, cmd) == true)
                        {
                            reason = cmd + " with msgId = " + msgId + " already exist.";
                            ret = CommandResult.Failure;
                        }
                        else
                        {
                            // Timeout length per command: CAPTURE uses XRayTimeoutMax, HEARTBEAT
                            // uses HbTimeout, HBSTATUS uses both of the values below, and every
                            // other command uses CmdTimeout.
                            if (cmd.Equals(Product500Command.CAPTURE))
                            {
                                AddCommandEntry(new Product500CommandEntry(msgId, cmd, MyProduct500.XRayTimeoutMax));
                            }
                            else if (cmd.Equals(Product500Command.HBSTATUS))
                            {
                                // HBSTATUS adds two entries with the same msgId, a HEARTBEAT one
                                // with HbTimeout and an HBSTATUS one with HbStsTimeout, so each
                                // expires and can be removed on its own. A later HBSTATUS add is
                                // rejected only while that msgId's HBSTATUS entry is still listed.
                                AddCommandEntry(new Product500CommandEntry(msgId, Product500Command.HEARTBEAT, MyProduct500.HbTimeout));
                                AddCommandEntry(new Product500CommandEntry(msgId, Product500Command.HBSTATUS, MyProduct500.HbStsTimeout));
                            }
                            else if (cmd.Equals(Product500Command.HEARTBEAT))
                            {
                                AddCommandEntry(new Product500CommandEntry(msgId, cmd, MyProduct500.HbTimeout));
                            }
                            else
                            {
                                AddCommandEntry(new Product500CommandEntry(msgId, cmd, MyProduct500.CmdTimeout));
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        reason = cmd + " with msgId = " + msgId + " due to exception: " + e.ToString();
                        ret = CommandResult.Failure;
                    }

                    // A failure is only logged here; the timer is still restarted below whatever
                    // the outcome, so earlier entries keep timing out after a rejected add.
                    if (ret == CommandResult.Failure)
                    {
                        MelraviaTrace.TraceError("AddCommand FAILED: {0}", reason);
                    }

                    // A failed add or a failed timer restart both make the result Failure.
                    if (StartTimer(0) == CommandResult.Failure)
                    {
                        MelraviaTrace.TraceError("AddCommand can't start timer.");
                        ret = CommandResult.Failure;
                    }

                }
            }
            
            return ret;
        }

        /// <summary>
        /// Removes the first entry that matches both msgId and cmd, and a pair that isn't listed
        /// still returns Success. Apart from the early returns, the result is whatever
        /// StartTimer(0) returns, since that call overwrites ret.
        /// </summary>
        public CommandResult RemoveCommand(string msgId, string cmd)
        {
            CommandResult ret = CommandResult.Success;

            if (commandTimer == null)
            {
                MelraviaTrace.TraceError("RemoveCommand: commandTimer == NULL.");
                MyProduct500.SendErrorMessage(Product500Command.INTERNAL, "", "Device Service has invalid timer, please restart Melravia Imaging.");
                return CommandResult.Failure;
            }

            lock (commandTimer)
            {
                if (commandList == null)
                {
                    MelraviaTrace.TraceError("CommandManager.RemoveCommand: commandList == NULL.");
                    MyProduct500.SendErrorMessage(Product500Command.INTERNAL, "", "Device Library has invalid command list, please restart the application.");
                    return CommandResult.Failure;
                }

                lock (commandList)
                {
                    try
                    {
                        if (StopTimer() == CommandResult.Failure)
                        {
                            ret = CommandResult.Failure;
                        }
                        else if (commandList.Count > 0)	// document(s) existed
                        {
                            Product500CommandEntry ce = new Product500CommandEntry();
                            // CheckCommand fills ce only on a match; on a miss it logs a warning
                            // and nothing is removed.
                            if (CheckCommand(msgId, cmd, ref ce) == CommandResult.Success)
                            {
                                commandList.Remove(ce); ;
                            }
                        }
                        else
                        {	// no any document
                            // An empty list returns before the restart, leaving the timer stopped
                            // while there is nothing to time.
                            return CommandResult.Success;
                        }
                    }
                    catch (Exception e)
                    {
                        string reason = cmd + " with msgId = " + msgId + "due to exception: " + e.ToString();
                        ret = CommandResult.Failure;
                    }

                    if ((ret = StartTimer(0)) == CommandResult.Failure)
                    {
                        MelraviaTrace.TraceError("RemoveCommand: can't start timer.");
                    }
                }
            }
            return ret;
        }
        
        /// <summary>
        /// For each name in cmdList, removes the first entry with that command in expiration order,
        /// whatever its msgId. For a list holding two CAPTURE entries, passing CAPTURE once removes
        /// only the earlier one, and names that aren't found are skipped.
        /// </summary>
        public CommandResult RemoveCommandList(string[] cmdList)
        {
            string reason = "";
            CommandResult ret = CommandResult.Success;

            if (commandTimer == null)
            {
                MelraviaTrace.TraceError("RemoveCommandList: commandTimer == NULL.");
                MyProduct500.SendErrorMessage(Product500Command.INTERNAL, "", "Device Library has invalid timer, please restart the application.");
                return CommandResult.Failure;
            }

            lock (commandTimer)
            {
                if (commandList == null)
                {
                    MelraviaTrace.TraceError("CommandManager.RemoveCommandList: commandList == NULL.");
                    MyProduct500.SendErrorMessage(Product500Command.INTERNAL, "", "Device Service has invalid command list, please restart the application.");
                    return CommandResult.Failure;
                }

                lock (commandList)
                {
                    try
                    {
                        if (StopTimer() == CommandResult.Failure)
                        {
                            reason = " timer can't be stopped.";
                            ret = CommandResult.Failure;
                        }
                        else if (commandList.Count > 0)
                        {
                            foreach (string cmd in cmdList)
                            {
                                foreach (Product500CommandEntry ce in commandList)
                                {
                                    if (ce.command == cmd)
                                    {
                                        commandList.Remove(ce);
                                        // Leaving the inner loop right after Remove keeps the
                                        // enumerator from advancing over a changed list, which
                                        // would throw.
                                        break;	// for
                                    }
                                }
                            }
                        }
                        else
                        {
                            // As in RemoveCommand, an empty list returns Success with the timer
                            // left stopped.
                            return CommandResult.Success;
                        }
                    }
                    catch (Exception e)
                    {
                        reason = e.ToString();
                        ret = CommandResult.Failure;
                    }


                    // On failure the timer is not restarted, unlike in AddCommand and
                    // RemoveCommand.
                    if (ret == CommandResult.Failure)
                    {
                        MelraviaTrace.TraceError("RemoveCommandList FAILED: {0} !!!!!!!!!!!!!!!!!!!!!!", reason);
                    }
                    // restart timer if successfully removed
                    else if ((ret = StartTimer(0)) == CommandResult.Failure)
                    {
                        MelraviaTrace.TraceError("RemoveCommandList: can't start timer !!!!!!!!!!!!!!!!!!!");
                    }

                }
            }
            
            return ret;
        }

        /// <summary>
        /// Returns Success with ce set to the first entry that matches both msgId and cmd, earliest
        /// expiration first; otherwise it returns Failure and leaves ce unchanged. It takes only
        /// the list lock, so callers that already hold it re-enter.
        /// </summary>
        public CommandResult CheckCommand(string msgId, string cmd, ref Product500CommandEntry ce)
        {
            if (commandList == null)
            {
                MelraviaTrace.TraceError("VisionDX.CheckCommand FAILED because commandList is NULL.");
                MyProduct500.SendErrorMessage(cmd, msgId, "Device Library has invalid command list, please restart the application.");
                return CommandResult.Failure;
            }

            lock (commandList)
            {
                foreach (Product500CommandEntry c in commandList)
                {
                    if ((c.messageID.Equals(msgId)) && (c.command.Equals(cmd)))
                    {
                        ce = c;
                        return CommandResult.Success;
                    }
                }

                MelraviaTrace.TraceWarning("CheckCommand: can't find \"{0}\" with {1}", cmd, msgId);
                return CommandResult.Failure;
            }
        }

        /// <summary>
        /// Uses the same match as CheckCommand but returns a bool, and a missing list counts as not
        /// found after an error is reported to the device.
        /// </summary>
        public bool FindCommand(string msgId, string cmd)
        {
            if (commandList == null)
            {
                MelraviaTrace.TraceError("FindCommand FALSE because commandList is NULL.");
                MyProduct500.SendErrorMessage(cmd, msgId, "Device Service has invalid command list, please restart Melravia Imaging.");
                return false; ;
            }

            lock (commandList)
            {
                foreach (Product500CommandEntry c in commandList)
                {
                    if ((c.messageID.Equals(msgId)) && (c.command.Equals(cmd)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Copies the head entry's fields into the ref arguments; the head has the earliest
        /// expiration because of AddCommandEntry's ordering. On an empty list it returns Failure
        /// and leaves the arguments as passed, which is how the callback loop ends.
        /// </summary>
        public CommandResult GetOldestCommand(ref string msgId, ref string cmd, ref DateTime dt)
        {
            if (commandList == null)
            {
                MelraviaTrace.TraceError("CommandManager.GetOldestCommand: commandList == NULL.");
                MyProduct500.SendErrorMessage(cmd, msgId, "Product500 has invalid command list, please restart Melravia Imaging.");
                return CommandResult.Failure;
            }

            lock (commandList)
            {
                LinkedListNode<Product500CommandEntry> node = commandList.First;
                if (node != null)
                {
                    msgId = node.Value.messageID ;
                    cmd = node.Value.command;
                    dt = node.Value.expiration;

                    return CommandResult.Success;
                }
                else
                {
                    MelraviaTrace.TraceWarning("Product500.GetOldestCommand: Cannot find \"{0}\" with {1}", cmd, msgId);
                    return CommandResult.Failure;
                }
            }
        }
        
        /// <summary>
        /// Disarms the timer by setting both the due time and the period to Infinite; the timer
        /// object stays usable for StartTimer.
        /// </summary>
        public SolriDor.Filters.CommandResult StopTimer()
        {
            if (commandTimer == null)
            {
                MelraviaTrace.TraceError("CommandManager.StopTimer FAILED because timer is NULL");
                MyProduct500.SendErrorMessage(Product500Command.INTERNAL, "", "Device Library has invalid timer, please restart the application.");
                return SolriDor.Filters.CommandResult.Failure;
            }

            lock (commandTimer)
            {

                try
                {
                    commandTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                catch (Exception e)
                {
                    MelraviaTrace.TraceError("CommandManager.StopTimer FAILED due to exception: {0}", e);
                    return SolriDor.Filters.CommandResult.Failure;
                }
            }

            return SolriDor.Filters.CommandResult.Success;
        }
        

        /// <summary>
        /// Arms the timer to fire once after sec seconds. Every caller here passes 0, which queues
        /// the callback right away, and exceptions from Change are caught and become Failure.
        /// </summary>
        public SolriDor.Filters.CommandResult StartTimer(int sec)
        {
            if (commandTimer == null)
            {
                MelraviaTrace.TraceError("StartTimer FAILED because timer is NULL");
                MyProduct500.SendErrorMessage(Product500Command.INTERNAL, "", "Device Library has invalid timer, please restart the application.");
                return SolriDor.Filters.CommandResult.Failure;
            }

            lock (commandTimer)
            {
                try
                {
                    // The due time is in milliseconds and the period is Infinite; a false return
                    // is only traced and still counts as Success.
                    if (!commandTimer.Change(sec * 1000, Timeout.Infinite))
                    {
                        MelraviaTrace.TraceWarning("StartTimer: timer has disposed.");
                    }
                }
                catch (Exception e)
                {
                    MelraviaTrace.TraceError("StartTimer: FAILED due to exception {0}", e);
                    return SolriDor.Filters.CommandResult.Failure;
                }
            }

            return SolriDor.Filters.CommandResult.Success;
        }

        /// <summary>
        /// The disposing flag is not consulted, so the finalizer path also stops and disposes the
        /// timer and clears the list.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                try
                {
                    // The timer is disarmed before disposal and the field is set to null, so later
                    // calls stop at their null checks instead of using a disposed timer.
                    if (commandTimer != null)
                    {
                        commandTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        commandTimer.Dispose();
                        commandTimer = null;
                    }
                    
                    if (commandList != null)
                    {
                        lock (commandList)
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
            // Set outside the check, so repeated calls skip the cleanup.
            disposed = true;
        }

        /// <summary>
        /// Dispose() calls Dispose(true)
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization keeps the finalizer from calling Dispose(false) again after
            // an explicit dispose.
            GC.SuppressFinalize(this);
        }
    } // class CommandManager
}
