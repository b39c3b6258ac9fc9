using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;

using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.UndoRedo
{
    /// <summary>
    /// This class manages undo and redo operations for the model.
    /// </summary>
    /// <typeparam name="T">Model type</typeparam>
    public class ActionManager<T> : IActionManager
        where T : INotifyActionModel
    {
        #region Fields

        private readonly int r_maxUndoRedoOperationsCount;
        private bool m_inAction;
        private Action m_currentAction;
        private bool m_isUnregisterWhileExceuteUndoRedoForAct;
        private readonly List<Action> r_redoActionList;
        private readonly List<Action> r_undoActionList;

        #endregion  // Fields

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether the data is changed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is changed; otherwise, <c>false</c>.
        /// </value>
        public bool IsChanged
        {
            get
            {
                return m_isChanged;
            }

            set
            {
                m_isChanged = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the undo list contant at least one object (i.e. a new user action).
        /// </summary>
        /// <value>
        ///   <c>true</c> if [can execute undo]; otherwise, <c>false</c>.
        /// </value>
        public bool CanExecuteUndo
        {
            get
            {
                return r_undoActionList.Count > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the redo list contant at least one object (i.e. a new user action).
        /// </summary>
        /// <value>
        ///   <c>true</c> if [can execute redo]; otherwise, <c>false</c>.
        /// </value>
        public bool CanExecuteRedo
        {
            get
            {
                return r_redoActionList.Count > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is executing undo or redo.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is executing undo redo; otherwise, <c>false</c>.
        /// </value>
        public bool IsExecutingUndoRedo
        {
            get;
            private set;
        }

        #endregion // Properties

        #region Event Declarations

        /// <summary>
        /// The UndoRedoCompleted event.
        /// </summary>
        private EventHandler<UndoRedoCompletedEventArgs> UndoRedoCompletedEvent;

        /// <summary>
        /// Occurs when Undo Redo operation is completed.
        /// </summary>
        public event EventHandler<UndoRedoCompletedEventArgs> UndoRedoCompleted
        {
            add
            {
                EventHandler<UndoRedoCompletedEventArgs> handler = this.UndoRedoCompletedEvent;
                EventHandler<UndoRedoCompletedEventArgs> tempHandler;
                do {
                    tempHandler = handler;
                    var newHandler = (EventHandler<UndoRedoCompletedEventArgs>)Delegate.Combine(tempHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<UndoRedoCompletedEventArgs>>(ref this.UndoRedoCompletedEvent, newHandler, tempHandler);
                } while (handler != tempHandler);
            }

            remove
            {
                EventHandler<UndoRedoCompletedEventArgs> handler = this.UndoRedoCompletedEvent;
                EventHandler<UndoRedoCompletedEventArgs> tempHandler;
                do {
                    tempHandler = handler;
                    var newHandler = (EventHandler<UndoRedoCompletedEventArgs>)Delegate.Remove(tempHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<UndoRedoCompletedEventArgs>>(ref this.UndoRedoCompletedEvent, newHandler, tempHandler);
                } while (handler != tempHandler);
            }
        }

        #endregion  // Event Declarations

        #region Constructors
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionManager{T}"/> class.
        /// </summary>
        public ActionManager()
        {
            // A missing setting falls back to "10", but a value that does not parse leaves the
            // count at 0, which makes every pruning pass empty the undo list.
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("MaxUndoRedoOperationsCount") ?? "10", out r_maxUndoRedoOperationsCount);
            r_redoActionList = new List<Action>();
            r_undoActionList = new List<Action>();
            m_referenceCount = 0;
        }

        #endregion // Constructors

        #region Methods
        
        /// <summary>
        /// Actions the recorder.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NotifyActionEventArgs"/> instance containing the event data.</param>
        private void ActionRecorder(object sender, NotifyActionEventArgs e)
        {
            // Changes are recorded only between StartAction and EndAction, and never while undo or
            // redo is replaying values, so replays do not record themselves.
            if ((!m_inAction) || (this.IsExecutingUndoRedo) || (m_currentAction == null))
            {
                return;
            }

            IAct change;
            // A null property name marks a collection method call; the element index and operation
            // kind then come from the event args.
            if (e.PropertyName == null)
            {
                //property name = null -> it is a call to a collection method
                change = new CollectionAct { Target = sender as INotifyAction, Value = e.OldValue, ElementIndex = e.ElementIndex, ActType = e.CollectionActType };
            }
            else
            {
                // Value holds the old value, so replaying this act restores the state before the
                // change.
                change = new Act { Target = sender as INotifyAction, PropertyName = e.PropertyName, Value = e.OldValue };
            }

            m_currentAction.Acts.Add(change);
        }

        /// <summary>
        /// Clears the undo redo list. 
        /// </summary>
        public void Clear()
        {
            m_currentAction = null;
            r_undoActionList.Clear();
            r_redoActionList.Clear();
            IsChanged = false;
            // Resetting the nesting count here means an EndAction for an action opened before
            // Clear returns early instead of committing.
            m_referenceCount = 0;
            NotifyCommandManagerOfCanExecuteChange();
        }

        /// <summary>
        /// Executes the redo operation.
        /// </summary>
        public void ExecuteRedo()
        {
            if (!CanExecuteRedo)
            {
                return;
            }

            // Redo takes the newest entry, the last one added by undo.
            m_currentAction = r_redoActionList[r_redoActionList.Count - 1];
            var reaction = ExecuteUndoRedo();

            // The reaction built during replay replaces the replayed action, so the undo list now
            // holds the values needed to reverse the redo.
            r_redoActionList.Remove(m_currentAction);
            if (reaction != null)
            {
                r_undoActionList.Add(reaction);
            }
            OnUndoRedoCompleted(reaction, false);
            NotifyCommandManagerOfCanExecuteChange();
        }

        /// <summary>
        /// Executes the undo redo operation.
        /// </summary>
        /// <returns>The model value before execution of the undo redo change occurs.</returns>
        private Action ExecuteUndoRedo()
        {
            try
            {
                this.IsExecutingUndoRedo = true;
                var reaction = new Action();

                // Acts are replayed in reverse order so later changes are undone before earlier
                // ones; the reaction therefore lists them in reverse again.
                for (var actIndex = m_currentAction.Acts.Count - 1; actIndex >= 0; actIndex--)
                {
                    var act = m_currentAction.Acts[actIndex];
                    // Any IAct whose exact type is not Act is cast to CollectionAct, so a new IAct
                    // type would throw here.
                    var actReaction = (act.GetType().Equals(typeof(Act))) ? ExceuteUndoRedoForAct((Act)act) : ExceuteUndoRedoForCollectionAct((CollectionAct)act);
                    reaction.Acts.Add(actReaction);
                }

                return reaction;
            }
            catch (Exception e)
            {
                Logger.Log(e);
                // On failure the exception is logged and null is returned; callers then drop the
                // entry instead of moving it to the other list.
                return null; 
            }
            finally
            {
                this.IsExecutingUndoRedo = false;
            }
        }

        /// <summary>
        /// Called when [undo redo completed].
        /// </summary>
        /// <param name="reaction">The reaction.</param>
        /// <param name="isUndoOperation">if set to <c>true</c> if the last reaction was undo operation.</param>
        private void OnUndoRedoCompleted(Action reaction, bool isUndoOperation)
        {
            if (UndoRedoCompletedEvent != null)
            {
                // The sender passed to handlers is the reaction, not this manager.
                UndoRedoCompletedEvent(reaction, new UndoRedoCompletedEventArgs(isUndoOperation));
            }
        }

        /// <summary>
        /// Executes the undo or redo for an act.
        /// </summary>
        /// <param name="act">The act.</param>
        /// <returns>The undone/redone act.</returns>
        private IAct ExceuteUndoRedoForAct(Act act)
        {
            var reaction = new Act
                {
                    Target = act.Target,
                    PropertyName = act.PropertyName
                };

            // The current value is read first so that the reaction can put it back later.
            var type = act.Target.GetType();
            var pinfo = type.GetProperty(act.PropertyName);
            reaction.Value = pinfo.GetValue(act.Target, null);
            // The flag makes Unregister only detach the handler, leaving the history untouched
            // while the value is set back.
            m_isUnregisterWhileExceuteUndoRedoForAct = true;
            Unregister(act.Target);
            m_isUnregisterWhileExceuteUndoRedoForAct = false;
            // The target is detached during the set so its own change notification is not
            // recorded.
            pinfo.SetValue(act.Target, act.Value, null);
            Register(act.Target);

            return reaction;
        }

        /// <summary>
        /// Executes the undo or redo for collection act.
        /// </summary>
        /// <param name="act">The act.</param>
        /// <returns>The undone/redone act.</returns>
        private IAct ExceuteUndoRedoForCollectionAct(CollectionAct act)
        {
            var reaction = new CollectionAct
                {
                    Target = act.Target,
                    Value = act.Value,
                    ElementIndex = act.ElementIndex
                };

            MethodInfo minfo = null;
            var type = act.Target.GetType();
            // Add and Remove pass the stored element; the other cases replace the parameters
            // below.
            object[] parameters = { act.Value };
            switch (act.ActType)
            {
                case CollectionActType.Add:
                    // Each case calls the inverse method by name: Add with Remove, Insert with
                    // RemoveAt, Clear with CopyToList, and each the other way round.
                    minfo = type.GetMethod(CollectionActType.Remove.ToString());
                    reaction.ActType = CollectionActType.Remove;
                    break;
                case CollectionActType.Remove:
                    minfo = type.GetMethod(CollectionActType.Add.ToString());
                    reaction.ActType = CollectionActType.Add;
                    break;
                case CollectionActType.Insert:
                    minfo = type.GetMethod(CollectionActType.RemoveAt.ToString());
                    reaction.ActType = CollectionActType.RemoveAt;
                    // RemoveAt only needs the index at which the element was inserted.
                    parameters = new object[] { act.ElementIndex };
                    break;
                case CollectionActType.RemoveAt:
                    minfo = type.GetMethod(CollectionActType.Insert.ToString());
                    reaction.ActType = CollectionActType.Insert;
                    // Insert puts the stored element back at its original index, for example
                    // element 5 at index 2.
                    parameters = new object[] { act.ElementIndex, act.Value };
                    break;
                case CollectionActType.Clear:
                    // CopyToList gets the stored value as its argument, which is assumed to hold
                    // the cleared contents.
                    minfo = type.GetMethod(CollectionActType.CopyToList.ToString());
                    reaction.ActType = CollectionActType.CopyToList;
                    break;
                case CollectionActType.CopyToList:
                    minfo = type.GetMethod(CollectionActType.Clear.ToString());
                    reaction.ActType = CollectionActType.Clear;
                    parameters = new object[] { };
                    break;
            }

            // A target without a method of the wanted name is skipped silently, though the
            // reaction is still returned.
            if (minfo != null)
            {
                minfo.Invoke(act.Target, parameters);
            }

            return reaction;
        }

        /// <summary>
        /// Executes the undo operation.
        /// </summary>
        public void ExecuteUndo()
        {
            if (!CanExecuteUndo)
            {
                return;
            }

            // Undo takes the newest entry, the last one committed by EndAction or added by redo.
            m_currentAction = r_undoActionList[r_undoActionList.Count - 1];
            var reaction = ExecuteUndoRedo();

            r_undoActionList.Remove(m_currentAction);
            if (reaction != null)
            {
                r_redoActionList.Add(reaction);
            }
            this.OnUndoRedoCompleted(reaction, true);
            NotifyCommandManagerOfCanExecuteChange();
        }

        /// <summary>
        /// Registers the specified target.
        /// so the system can record actions on the model.
        /// </summary>
        /// <param name="target">The target.</param>
        public void Register(INotifyAction target)
        {
            // Registering the same target twice adds the handler twice, and each change is then
            // recorded twice.
            target.NotifyAction += ActionRecorder;
        }

        /// <summary>
        /// Starts the action and tells the service if 
        /// it should record events.
        /// </summary>
        public void StartAction()
        {
            if (IsExecutingUndoRedo)
            {
                return;
            }

            m_inAction = true;
            // Calls may nest; only the outermost StartAction creates a new action, so nested
            // changes are grouped into one undo step.
            if (m_referenceCount++ == 0)
            {
                m_currentAction = new Action();
            }
        }

        /// <summary>
        /// Ends the action and tells the service 
        /// if it should stop recording events.
        /// </summary>
        public void EndAction()
        {
            if (this.IsExecutingUndoRedo)
            {
                return;
            }

            // An EndAction with no matching StartAction is ignored, so the count never goes below
            // zero.
            if (m_referenceCount == 0)
            {
                return;
            }

            // Only the outermost EndAction commits; an action with no acts is dropped and leaves
            // the lists unchanged.
            if (--m_referenceCount == 0)
            {
                m_inAction = false;
                if (m_currentAction.Acts.Count > 0)
                {
                    this.IsChanged = true;
                    r_undoActionList.Add(m_currentAction);
                    // A new user change starts a new branch of history, so redo entries can no
                    // longer apply.
                    r_redoActionList.Clear();
                    PruneUndoList();
                    NotifyCommandManagerOfCanExecuteChange();
                }
            }
        }

        /// <summary>
        /// Unregisters the specified target.
        /// If target is null, then all actions are deleted
        /// from undo redo lists.
        /// Else, actions on the provided target are deleted
        /// from undo redo lists.
        /// Unregister is used for the registered target and also the target is removed.
        /// </summary>
        /// <param name="target">The target.</param>
        public void Unregister(INotifyAction target)
        {
            // A null target detaches no handler but still goes through the lists and removes acts
            // whose Target is null.
            if (target != null)
            {
                target.NotifyAction -= ActionRecorder;
            }

            if (!m_isUnregisterWhileExceuteUndoRedoForAct)
            {
                //undo
                if (r_undoActionList.Count > 0)
                {
                    var removedAction = new List<Action>();
                    foreach (var action in r_undoActionList)
                    {
                        if (action.Acts.Count > 0)
                        {
                            var removedAct = new List<IAct>();
                            foreach (IAct act in action.Acts)
                            {
                                if (act.Target == target)
                                {
                                    removedAct.Add(act);
                                }
                            }

                            // Matching acts are removed after the scan, because changing a list
                            // while enumerating it throws.
                            if (removedAct.Count > 0)
                            {
                                foreach (var act in removedAct)
                                {
                                    action.Acts.Remove(act);
                                }
                            }
                        }

                        // An action left with no acts would undo nothing, so it is removed from
                        // the history.
                        if (action.Acts.Count == 0)
                        {
                            removedAction.Add(action);
                        }
                    }

                    if (removedAction.Count > 0)
                    {
                        foreach (var action in removedAction)
                        {
                            r_undoActionList.Remove(action);
                        }
                    }
                }

                //redo
                if (r_redoActionList.Count > 0)
                {
                    var removedAction = new List<Action>();
                    foreach (var action in r_redoActionList)
                    {
                        if (action.Acts.Count > 0)
                        {
                            var removedAct = new List<IAct>();
                            foreach (IAct act in action.Acts)
                            {
                                if (act.Target == target)
                                {
                                    removedAct.Add(act);
                                }
                            }

                            if (removedAct.Count > 0)
                            {
                                foreach (var act in removedAct)
                                {
                                    action.Acts.Remove(act);
                                }
                            }
                        }

                        if (action.Acts.Count == 0)
                        {
                            removedAction.Add(action);
                        }
                    }

                    if (removedAction.Count > 0)
                    {
                        foreach (var action in removedAction)
                        {
                            r_redoActionList.Remove(action);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reduces the number of UndoRedo operations to the maximum number of allowed operations.
        /// </summary>
        public void PruneUndoList()
        {
            // The oldest entries sit at index 0, so those are dropped first; with a limit of 10,
            // an 11th action removes the first.
            while (r_undoActionList.Count > r_maxUndoRedoOperationsCount && r_undoActionList.Count > 0)
            {
                r_undoActionList.RemoveAt(0);
            }
        }

        /// <summary>
        /// Notifies the command manager of can execute status change.
        /// </summary>
        private void NotifyCommandManagerOfCanExecuteChange()
        {
            // WPF rechecks command CanExecute only when requeried, so undo and redo buttons
            // refresh after the lists change.
            CommandManager.InvalidateRequerySuggested();
        }
        
        #endregion // Methods

        #region Fields

        /// <summary>
        /// Nesting depth of StartAction calls that have not yet been ended.
        /// </summary>
        private int m_referenceCount;
        private bool m_isChanged;

        #endregion
    }
}
