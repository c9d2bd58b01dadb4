/*
 * Implements ICommand with a Message of "None"; every other member throws NotImplementedException
 * when called, so only Message can be used on an instance.
 */
using Sumo.SumoExport;

namespace Sumo.Support.Undomanager
{
    class DummyCommand : ICommand
    {
        public bool Undoable()
        {
            throw new System.NotImplementedException();
        }

        public bool InContext(object context)
        {
            throw new System.NotImplementedException();
        }

        public void Execute()
        {
            throw new System.NotImplementedException();
        }

        public void Undo()
        {
            throw new System.NotImplementedException();
        }

        public void Redo()
        {
            throw new System.NotImplementedException();
        }

        public string Message()
        {
            return "None";
        }
    }
}
