/*
 * Tests the undo/redo action manager against a small model that raises NotifyAction just before
 * each change, carrying the old property value or the affected collection element and its index.
 * Each test registers one or two models, groups changes between StartAction and EndAction, then
 * runs undo and redo and checks the model's state and the CanExecuteUndo, CanExecuteRedo and
 * IsChanged flags. The last test installs a temporary configuration with a history limit of 2 and
 * restores the previous configuration in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.UndoRedo;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// A model object that reports its changes the way the program's models do: the old value
    /// of a property before it changes, and the removed element of a collection with its index.
    /// </summary>
    public class UndoTestModel : INotifyAction
    {
        private string m_name;

        public UndoTestModel()
        {
            Items = new List<string>();
        }

        public event EventHandler<NotifyActionEventArgs> NotifyAction;

        public List<string> Items { get; private set; }

        public string Name
        {
            get
            {
                return m_name;
            }

            set
            {
                // The event is raised before m_name is assigned, so its arguments carry the old
                // value that undo restores. With no subscriber nothing is reported, so an object
                // initializer run before Register is not recorded.
                if (NotifyAction != null)
                {
                    NotifyAction(this, new NotifyActionEventArgs("Name", m_name));
                }

                m_name = value;
            }
        }

        public void Insert(int index, string element)
        {
            if (NotifyAction != null)
            {
                NotifyAction(this, new NotifyActionEventArgs(CollectionActType.Insert, element, index));
            }

            Items.Insert(index, element);
        }

        public void RemoveAt(int index)
        {
            if (NotifyAction != null)
            {
                // Items[index] is read before the removal so the arguments carry the removed
                // element; an index out of range throws here, before anything is reported or
                // removed.
                NotifyAction(this, new NotifyActionEventArgs(CollectionActType.RemoveAt, Items[index], index));
            }

            Items.RemoveAt(index);
        }

        /// <summary>
        /// Register and Unregister are empty: this model keeps no state to set up or tear down
        /// beyond its own fields.
        /// </summary>
        public void Register()
        {
        }

        public void Unregister()
        {
        }
    }

    public class UndoRedoTests
    {
        /// <summary>
        /// Wrapping the single property set in one StartAction/EndAction pair makes it exactly one
        /// undo step.
        /// </summary>
        private static void Change(IActionManager manager, UndoTestModel model, string name)
        {
            manager.StartAction();
            model.Name = name;
            manager.EndAction();
        }

        [Fact]
        public void PropertyChangeIsUndoneAndRedone()
        {
            IActionManager manager = new ActionManager<INotifyActionModel>();
            // The initial name is set before Register, so "Well A1" is the base state and is not
            // in the history.
            var model = new UndoTestModel { Name = "Well A1" };
            manager.Register(model);

            Change(manager, model, "Sample 1");
            Assert.True(manager.IsChanged);

            manager.ExecuteUndo();
            Assert.Equal("Well A1", model.Name);
            Assert.False(manager.CanExecuteUndo);

            manager.ExecuteRedo();
            Assert.Equal("Sample 1", model.Name);
            Assert.False(manager.CanExecuteRedo);

            manager.ExecuteUndo();
            Assert.Equal("Well A1", model.Name);
        }

        [Fact]
        public void CollectionChangesOfNestedActionsAreUndoneAndRedoneAsOneStep()
        {
            IActionManager manager = new ActionManager<INotifyActionModel>();
            var model = new UndoTestModel();
            model.Items.AddRange(new[] { "a", "b", "c" });
            manager.Register(model);

            // Nested actions: the inner EndAction does not close the step, so both changes form
            // one step. Trace: [a,b,c] becomes [b,c] after RemoveAt(0), then [b,x,c] after
            // Insert(1,"x"); one undo restores [a,b,c].
            manager.StartAction();
            manager.StartAction();
            model.RemoveAt(0);
            manager.EndAction();
            model.Insert(1, "x");
            manager.EndAction();

            manager.ExecuteUndo();
            Assert.Equal(new[] { "a", "b", "c" }, model.Items);
            Assert.False(manager.CanExecuteUndo);

            manager.ExecuteRedo();
            Assert.Equal(new[] { "b", "x", "c" }, model.Items);
        }

        [Fact]
        public void NothingIsRecordedOutsideAnActionAndEmptyHistoryDoesNothing()
        {
            IActionManager manager = new ActionManager<INotifyActionModel>();
            var model = new UndoTestModel { Name = "A1" };
            manager.Register(model);

            // Undo and redo on an empty history are expected to do nothing and not throw.
            manager.ExecuteUndo();
            manager.ExecuteRedo();
            // This change happens outside any action, so it is not recorded and B1 survives.
            model.Name = "B1";
            manager.StartAction();
            manager.EndAction();
            // An action with no changes records nothing, and the extra EndAction without a
            // matching StartAction must be harmless.
            manager.EndAction();

            Assert.Equal("B1", model.Name);
            Assert.False(manager.CanExecuteUndo);
            Assert.False(manager.IsChanged);
        }

        [Fact]
        public void NewActionClearsTheRedoHistory()
        {
            IActionManager manager = new ActionManager<INotifyActionModel>();
            var model = new UndoTestModel { Name = "A1" };
            manager.Register(model);

            Change(manager, model, "B1");
            manager.ExecuteUndo();
            // Recording C1 while B1 is waiting to be redone discards the redo history; the only
            // undo step left is C1, which leads back to A1.
            Change(manager, model, "C1");

            Assert.False(manager.CanExecuteRedo);
            manager.ExecuteUndo();
            Assert.Equal("A1", model.Name);
        }

        [Fact]
        public void UnregisterDropsTheHistoryOfTheTarget()
        {
            IActionManager manager = new ActionManager<INotifyActionModel>();
            var well = new UndoTestModel { Name = "A1" };
            var list = new UndoTestModel();
            list.Items.Add("a");
            manager.Register(well);
            manager.Register(list);

            Change(manager, well, "B1");
            manager.StartAction();
            list.RemoveAt(0);
            manager.EndAction();
            // Unregistering the list drops its RemoveAt step, so the one undo goes to the well's
            // step and the list stays empty.
            manager.Unregister(list);

            manager.ExecuteUndo();
            Assert.Equal("A1", well.Name);
            Assert.Empty(list.Items);
            Assert.False(manager.CanExecuteUndo);
        }

        [Fact]
        public void FailedUndoLeavesNoEmptyEntryInTheHistory()
        {
            IActionManager manager = new ActionManager<INotifyActionModel>();
            var model = new UndoTestModel();
            manager.Register(model);

            manager.StartAction();
            model.Insert(0, "a");
            manager.EndAction();
            // Clearing Items outside the manager leaves nothing at index 0 for the recorded Insert
            // to be undone against. The check that follows expects that this failed undo adds
            // nothing to the redo history.
            model.Items.Clear();
            manager.ExecuteUndo();

            Assert.False(manager.CanExecuteRedo);
            manager.Unregister(model);
        }

        [Fact]
        public void UndoHistoryKeepsOnlyTheConfiguredNumberOfActions()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings><add key=\"MaxUndoRedoOperationsCount\" value=\"2\" /></appSettings></configuration>");
            AriaMxConfigurationManager previous = AriaMxConfigurationManager.Current;
            try
            {
                // The limit of 2 is read from this configuration, so it must be installed before
                // the manager is constructed.
                AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(path);
                IActionManager manager = new ActionManager<INotifyActionModel>();
                var model = new UndoTestModel { Name = "A1" };
                manager.Register(model);

                Change(manager, model, "B1");
                Change(manager, model, "C1");
                // Three steps with a limit of 2: the oldest step (A1 to B1) is dropped. Two undos
                // go D1, C1, B1, and then nothing is left, so the name never returns to A1.
                Change(manager, model, "D1");
                manager.ExecuteUndo();
                manager.ExecuteUndo();

                Assert.Equal("B1", model.Name);
                Assert.False(manager.CanExecuteUndo);
            }
            finally
            {
                // The previous configuration is restored even if an assertion fails, so later
                // tests do not inherit the limit.
                AriaMxConfigurationManager.Current = previous;
                File.Delete(path);
            }
        }
    }
}
