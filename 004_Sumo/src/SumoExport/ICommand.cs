namespace Sumo.SumoExport
{
    /// <summary>
    /// This is a helpful interface that represents a Sumo external command. We have made this <br/>
    /// interface because a lot of people want to use Sumo as a Dll and simple want to call <br/>
    /// functions in Sumo. These functions would then be exposed via the <see cref="SumoAPI"/> <br/>
    /// class and you could subscribe to lists of possible functions. For example command for <br/>
    /// creating a unit, new connects, rename pipes, building models and so on and so forth.
    /// </summary>
    public interface ICommand
    {
        /* Help function for receiving exection status */
        /// <summary>Check if the command can be undone.</summary>
        bool Undoable();

        /// <summary>The command can be dependant of the context such as GUI/non gui,  Procgraph/nonprocgraph</summary>
        bool InContext(object context);
        
        /* Functions for execution of the plan */
        /// <summary>Should put the command into the event queue.</summary>
        void Execute();
    
        /// <summary>Should put the command into the event queue in reverse order.</summary>
        void Undo();    

        /// <summary>Should put the command into the event queue again.</summary>
        void Redo();    
        
        /// <summary>The message that will accompany the action in the Undo Stack</summary>
        string Message();
    }

    /// <summary>
    /// The level of command is a way to depecitate how important the command is in the set of commands<br/>
    /// for example if we undo a save command, then the undo level would be rather low because no important<br/>
    /// variables in the project have been modified and thus an undo on these states save not be able to succeed.
    /// </summary>
    public enum CommandLevel 
    {
        /// <summary>For example simple GUI commands like GUIProcGraphMoveGroup</summary>
        Detail, 

        /// <summary>File related, Save, Load, .... New</summary>
        ProjectModifying,

        /// <summary>Model setup, Plant wide, Equation definition change, .... New plant or plant modification</summary>
        PlantModifying,

        /// <summary>"Not yet fully implemented entirely in Sumo and as such not usable"</summary>
        ModelModifying,

        /// <summary>Not wrapped: the command keeps only its own InContext</summary>
        Pure
    }

     
}
