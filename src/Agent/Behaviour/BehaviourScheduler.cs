/*
 * Keeps every scheduled behaviour in one of three collections (ready, running or suspended) and
 * moves its schedule unit between them as it is started, suspended, woken or removed, setting
 * Behaviour.State to match each move. Add refuses a behaviour already held in any collection and
 * files it by its current state. Remove, GetPriority and ChangePriority pick the collection from
 * behaviour.State, so a state that no longer matches its collection makes the lookup miss. Start,
 * Suspend and WakeUp each search only the collection for the state they move from, and throw
 * BehaviourNotExistException when nothing matches.
 */
using System;
using System.Threading ;
namespace AgentService.Agent.Behaviour
{
	/// <summary>
	/// this class gives a default implementation of IBehaviourScheduler
	/// </summary>
	[Serializable]
	public class BehaviourScheduler : IBehaviourScheduler
	{
		/// <summary>
		/// all the ready behaviours
		/// </summary>
		private BehaviourScheduleUnitCollection ready;

		/// <summary>
		/// all the running behaviours
		/// </summary>
		private BehaviourScheduleUnitCollection running;

		/// <summary>
		/// all the suspended behaviours
		/// </summary>
		private BehaviourScheduleUnitCollection suspended;

		/// <summary>
		/// constructor for BehaviourScheduler;
		/// </summary>
		public BehaviourScheduler()
		{
			// All three collections start empty, and a unit is only ever added to the one matching
			// its behaviour's state.
			this.ready = new BehaviourScheduleUnitCollection();
			this.running = new BehaviourScheduleUnitCollection();
			this.suspended = new BehaviourScheduleUnitCollection();
		}

		#region IBehaviourScheduler Members

		public void Add(Behaviour behaviour)
		{
			// Checking all three collections keeps one behaviour from getting two schedule units.
			if(this.ready.Contains(behaviour) || this.running.Contains(behaviour) || this.suspended.Contains(behaviour))
				throw new BehaviourAlreadyExistException(behaviour.Name);
			else
			{
				BehaviourScheduleUnit unit ;
				// A state other than the four listed, such as Terminated, matches no case, so the
				// behaviour is not added and nothing is thrown.
				switch(behaviour.State)
				{
					case BehaviourState.Ready:
						unit = new BehaviourScheduleUnit(behaviour);
						this.ready.Add(unit);
						break;
					case BehaviourState.Running:
						unit = new BehaviourScheduleUnit(behaviour);
						this.running.Add(unit); 
						break;
					case BehaviourState.Suspended:
						unit = new BehaviourScheduleUnit(behaviour);
						this.suspended.Add(unit);
						break;
					case BehaviourState.Unknown:
						unit = new BehaviourScheduleUnit(behaviour);
						// Unknown is turned into Ready so the behaviour sits in the ready
						// collection, where Start and StartAll look for it.
						unit.behaviour.State = BehaviourState.Ready;
						this.ready.Add(unit);
						break;
				}
			}
		}

		/// <summary>
		/// Same filing rules as Add(Behaviour), but the unit is built with the given thread
		/// priority.
		/// </summary>
		public void Add(Behaviour behaviour, ThreadPriority priority)
		{
			if(this.ready.Contains(behaviour) || this.running.Contains(behaviour) || this.suspended.Contains(behaviour))
				throw new BehaviourAlreadyExistException(behaviour.Name);
			else
			{
				BehaviourScheduleUnit unit ;
				switch(behaviour.State)
				{
					case BehaviourState.Ready:
						unit = new BehaviourScheduleUnit(behaviour,priority);
						this.ready.Add(unit);
						break;
					case BehaviourState.Running:
						unit = new BehaviourScheduleUnit(behaviour,priority);
						this.running.Add(unit); 
						break;
					case BehaviourState.Suspended:
						unit = new BehaviourScheduleUnit(behaviour,priority);
						this.suspended.Add(unit);
						break;
					case BehaviourState.Unknown:
						unit = new BehaviourScheduleUnit(behaviour,priority);
						unit.behaviour.State = BehaviourState.Ready;
						this.ready.Add(unit);
						break;
				}
			}

		}

		public void Remove(Behaviour behaviour)
		{
			BehaviourScheduleUnitCollection collection = null;
			// The state decides which single collection is searched. Any state other than Ready,
			// Running or Suspended throws BehaviourException before any search.
			switch(behaviour.State)
				{
					case BehaviourState.Ready:
						collection = ready;
						break;
					case BehaviourState.Running:
						collection = running ;
						break ;
					case BehaviourState.Suspended:
						collection = suspended;
						break;
					default:
						throw new BehaviourException() ;
				}
			foreach(BehaviourScheduleUnit unit in collection)
			{
				// Matches by Name, whereas Start, Suspend, WakeUp and the priority methods match
				// with Equals.
				if(unit.behaviour.Name == behaviour.Name)
				{
					//release Mutex
					unit.Release();
					//remove references
					foreach(BehaviourThreadUnit behUnit in unit.behaviour.threads)
					{
						behUnit.Abort() ;
					}
					//change behaviour state
					unit.behaviour.State = BehaviourState.Terminated ;
					//remove from collection
					collection.Remove(unit);
					// Returning right after collection.Remove ends the foreach, so the loop never
					// steps on after the collection has changed.
					return ;
				}
			}
		}

		/// <summary>
		/// Releases and aborts every unit in all three collections and then empties each one.
		/// bModifyState only controls whether each behaviour is marked Terminated; the collections
		/// are cleared either way.
		/// </summary>
		public void RemoveAll(bool bModifyState)
		{
			foreach(BehaviourScheduleUnit unit in ready)
			{
				unit.Release();
				unit.Abort();

				foreach(BehaviourThreadUnit behUnit in unit.behaviour.threads)
				{
					behUnit.Abort() ;
				}
				if(bModifyState)
				{
					unit.behaviour.State = BehaviourState.Terminated ;
				}
			}
			// Clearing happens after the loop so the collection being enumerated is not changed
			// during the enumeration.
			this.ready.Clear() ;
			foreach(BehaviourScheduleUnit unit in running)
			{
				unit.Release();
				unit.Abort();

				foreach(BehaviourThreadUnit behUnit in unit.behaviour.threads)
				{
					behUnit.Abort() ;
				}
				if(bModifyState)
				{
					unit.behaviour.State = BehaviourState.Terminated ;
				}
			}
			this.running.Clear() ;
			foreach(BehaviourScheduleUnit unit in suspended)
			{
				unit.Release();
				unit.Abort();

				foreach(BehaviourThreadUnit behUnit in unit.behaviour.threads)
				{
					behUnit.Abort() ;
				}
				if(bModifyState)
				{
					unit.behaviour.State = BehaviourState.Terminated ;
				}
			}
			this.suspended.Clear();
		}

		/// <summary>
		/// Moves every ready unit into running, then starts every unit in running, including those
		/// that were already running. With 2 ready and 1 running, Start is called on all 3.
		/// </summary>
		public void StartAll()
		{
			foreach(BehaviourScheduleUnit unit in ready)
			{
				unit.behaviour.State = BehaviourState.Running ;
				running.Add(unit);
			}
			ready.Clear() ;
			foreach(BehaviourScheduleUnit unit in running)
			{
					unit.Start();
			}
		}

		public void Start(Behaviour behaviour)
		{
			// Only the ready collection is searched, so a running or suspended behaviour throws
			// BehaviourNotExistException here.
			foreach(BehaviourScheduleUnit unit in ready)
			{
				if(unit.behaviour.Equals(behaviour))
				{
					// The unit is started before it moves, and the method returns at once so the
					// modified ready collection is not enumerated further.
					unit.Start();
					ready.Remove(unit);
					running.Add(unit);
					unit.behaviour.State = BehaviourState.Running ;
					return;
				}
			}
			throw new BehaviourNotExistException(behaviour.Name) ;
		}

		public void Suspend(Behaviour behaviour)
		{
			// Only running behaviours can be suspended. The unit is suspended first, then moved to
			// suspended and its state is set to Suspended.
			foreach(BehaviourScheduleUnit unit in running)
			{
				if(unit.behaviour.Equals(behaviour))
				{
					unit.Suspend();
					running.Remove(unit);
					unit.behaviour.State = BehaviourState.Suspended;
					suspended.Add(unit);
					return ;
				}
			}
			throw new BehaviourNotExistException(behaviour.Name) ;
		}

		public void SuspendAll()
		{
			// Suspended units are added inside the loop, but running is cleared only after the
			// loop ends.
			foreach(BehaviourScheduleUnit unit in running)
			{
				unit.Suspend();
				unit.behaviour.State = BehaviourState.Suspended ;
				suspended.Add(unit);
			}
			running.Clear() ;
		}

		public void WakeUp(Behaviour behaviour)
		{
			// Only suspended behaviours are searched. The unit is resumed, moved back to running
			// and marked Running.
			foreach(BehaviourScheduleUnit unit in suspended)
			{
				if(unit.behaviour.Equals(behaviour))
				{
					unit.Resume();
					suspended.Remove(unit);
					unit.behaviour.State = BehaviourState.Running ;
					running.Add(unit);
					return ;
				}
			}
			throw new BehaviourNotExistException(behaviour.Name) ;
		}

		public void WakeUpAll()
		{
			// The mirror of SuspendAll: every suspended unit is resumed and moved to running, then
			// suspended is emptied.
			foreach(BehaviourScheduleUnit unit in suspended)
			{
				unit.Resume();
				unit.behaviour.State = BehaviourState.Running;
				running.Add(unit);
			}
			suspended.Clear() ;
		}

		public ThreadPriority GetPriority(Behaviour behaviour)
		{
			// Throws BehaviourNotExistException both when the matching collection holds no such
			// behaviour and when the state is not Ready, Running or Suspended.
			switch(behaviour.State)
			{
				case BehaviourState.Ready:
					foreach(BehaviourScheduleUnit unit in ready)
					{
						if(unit.behaviour.Equals(behaviour))
						{
							return unit.Priority ;
						}
					}
					throw new BehaviourNotExistException(behaviour.Name) ;
				case BehaviourState.Running:
					foreach(BehaviourScheduleUnit unit in running)
					{
						if(unit.behaviour.Equals(behaviour))
						{
							return unit.Priority ;
						}
					}
					throw new BehaviourNotExistException(behaviour.Name) ;
				case BehaviourState.Suspended:
					foreach(BehaviourScheduleUnit unit in suspended)
					{
						if(unit.behaviour.Equals(behaviour))
						{
							return unit.Priority ;
						}
					}
					throw new BehaviourNotExistException(behaviour.Name) ;
				default :
					throw new BehaviourNotExistException(behaviour.Name);
			}
		}

		public void ChangePriority(Behaviour behaviour, ThreadPriority priority)
		{
			// Unlike GetPriority, a miss in the chosen collection is silent. Every matching unit
			// gets the new priority. Only an unlisted state throws.
			switch(behaviour.State)
			{
				case BehaviourState.Ready:
					foreach(BehaviourScheduleUnit unit in ready)
					{
						if(unit.behaviour.Equals(behaviour))
						{
							unit.Priority = priority ;
						}
					}
					break ;
				case BehaviourState.Running:
					foreach(BehaviourScheduleUnit unit in running)
					{
						if(unit.behaviour.Equals(behaviour))
						{
							unit.Priority = priority ;
						}
					}
					break ;
				case BehaviourState.Suspended:
					foreach(BehaviourScheduleUnit unit in suspended)
					{
						if(unit.behaviour.Equals(behaviour))
						{
							unit.Priority = priority ;
						}
					}
					break ;
				default :
					throw new BehaviourNotExistException(behaviour.Name);
			}
		}
		#endregion
	}
}
