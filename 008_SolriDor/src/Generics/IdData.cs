using System;

namespace SolriDor.Generics {
	/// <summary>
	/// Holds an ID under a lock, tells listeners when it changes, and puts the old value back if a
	/// listener throws.
	/// </summary>
	public class IdData<IdType> : IEquatable<IdType>, IEquatable<IdData<IdType>> where IdType : IEquatable<IdType> {
		// user data attribute
		private IdType _id = default(IdType);

		
		// safe shared data for use in multiple thread stack
		// see http://www.codeproject.com/Articles/33113/Multi-thread-Safe-Shared-Data-for-Both-Reference-O
		private Object _lock = new Object();


		// user data attribute, see http://stackoverflow.com/questions/21327087/net-events-as-properties
		// user data event instance could not be serialized, see http://stackoverflow.com/questions/9717225/serialize-event-in-c-sharp
		private event EventHandler _changed = null;


		public event EventHandler Changed {
			add {
				lock(_lock) {
					_changed += value;
				}
			}
			remove {
				lock(_lock) {
					_changed -= value;
				}
			}
		}


		/// <summary> [always use default event patten] select event handler to call on user's value changed. </summary>
		protected virtual void OnChangeEvent(ChangeArgs e) {
			// The handler is copied under the lock so that an unsubscribe on another thread cannot
			// null it between the check and the call.
			EventHandler e_backup;

			lock(_lock) {
				e_backup = _changed;
			}

			if(e_backup != null) {
				e_backup(this, e);
			}
		}


		/// <summary> the Id to relative to this object data </summary>
		public virtual IdType ID {
			get {
				lock(_lock) {
					return _id;
				}
			}
			// Setting an equal value, or the same reference, does nothing and raises no event.
			set {
				Exception e = null;
				ChangeArgs eArgs = null;
				Boolean _eventflag = false, _handlemode = false;
				IdType _old;

				lock(_lock) {
					_old = _id;

					// real update logic
					if(!object.ReferenceEquals(value, _old) &&
						(object.ReferenceEquals(value, null) || object.ReferenceEquals(_old, null) || !value.Equals(_old))
						) {
						_handlemode = true;
	
						// The value is written before the event fires, so handlers see the new ID
						// through the getter.
						try {
							// fails to initial args
							if((eArgs = new ChangeArgs(_old, value)) != null) {
								// try to write really
								_id = value;
								// try to call event
								_eventflag = true;
								OnChangeEvent(eArgs);
							}
						}
						catch(Exception ex) {
							if(eArgs != null) {
								eArgs.LastException = ex;
							}
							e = ex;
						}

						// budget cache error from handler,
						// set write value back
						if(eArgs != null && eArgs.LastException != null) {
							try {
								// always let inner exception by privilege
								e = eArgs.LastException;
								_id = _old;
								if(_eventflag) {
									eArgs.SetRecoveryFlag();
									OnChangeEvent(eArgs);
								}
							}
							catch {
								// do nothing
							}
						}
					}
				}

				// process error from event-handlers
				if(_handlemode && (e != null || eArgs == null)) {
					try {
						string message = new System.Text.StringBuilder().AppendFormat("ID change from '{0}' to '{1}' failed in '{2}'.", _old, value, typeof(IdData<IdType>).Name).ToString();
						e = (eArgs != null) ? (_eventflag ? (Exception)new InvalidEventHandlingException(message, e) : (Exception)new InvalidIdException(message, e)) : (Exception)new InvalidOperationException(message, e);
						
					}
					catch(Exception _e) {
						e = _e;
					}
					finally {
						throw e;
					}
				}
			}
		}
		public Boolean Equals(IdType id) {
			return object.Equals(id, ID);
		}
		public Boolean Equals(IdData<IdType> data) {
			return !object.ReferenceEquals(data, null) && Equals(data.ID);
		}

		public IdData(IdType id) {
			lock(_lock) {
				_id = id;
			}
		}


		public class InvalidIdException : Exception {
			public InvalidIdException() : this("Invalid ID detected", null) { }
			public InvalidIdException(string message) : this(message, null) { }
			public InvalidIdException(string message, Exception innerException) : base(message, innerException) { }
		}
		public class InvalidEventHandlingException : Exception {
			public InvalidEventHandlingException() : this("Invalid ID event handling detected", null) { }
			public InvalidEventHandlingException(string message) : this(message, null) { }
			public InvalidEventHandlingException(string message, Exception innerException) : base(message, innerException) { }
		}


		public class ChangeArgs : EventArgs {
			// whether IdData.ID.set is safely done, event is not filter-able for this flag
			public IdType OldIdValue { get; private set; }
			public IdType NewIdValue { get; private set; }
			/// <summary> all things is checked and budgeted, and work fine. </summary>
			public Boolean IsValid { get { return LastException == null || IsRecovery; } }
			/// <summary> always invoked in a default event contact, and twice </summary>
			/// a user handler should check if it is "revalid".
			public Boolean IsRecovery { get; private set; }
			private Exception _lastExceprion = null;
			/// <summary>
			/// Only the first exception is kept, so a later failure during recovery cannot replace
			/// the root cause.
			/// </summary>
			public Exception LastException {
				get {
					return _lastExceprion;
				}
				set {
					if(_lastExceprion == null) {
						_lastExceprion = value;
					}
				}
			}

			public ChangeArgs(IdType oldIdValue, IdType newIdValue) {
				OldIdValue = oldIdValue;
				NewIdValue = newIdValue;
				IsRecovery = false;
			}
			
			/// <summary> called in a default value changed event contact </summary>
			public void SetRecoveryFlag() {
				IdType backup = OldIdValue;
				OldIdValue = NewIdValue;
				NewIdValue = backup;
				IsRecovery = true;
			}
		}
		/// <summary> [always use default event patten] handle to observe event on user's value changed. </summary>
		// see http://stackoverflow.com/questions/21327087/net-events-as-properties
		public delegate void EventHandler(Object sender, ChangeArgs data);
	}
}
