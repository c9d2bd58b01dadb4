using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Sumo.Support.EventArguments;

namespace Sumo.Engine
{
    using Sumo.Support.DataManipulation;
    using Sumo.Support.Initialization;
    using Sumo.Support.Logging;
    using Sumo.Support.Undomanager;
    using System.Windows.Forms;

    /// <summary>
    /// Core of the SUMO executable that handles all the calculations.
    /// 
    /// Interfaces with the core of the Model through use of our own C-wrapper.
    /// 
    /// Has logic to load, init,... a model.
    /// </summary>
    /// 
    /// <changelog>
    /// <update date="12.06.2013">Added BeforeCommandSent event.</update>
    /// </changelog>
    internal class SumoCore : Interfaces.IUnitProvider
    {
        #region Interopdelegates
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate Int32 CallBackFunctionC(IntPtr handle);

        /// <remarks>
        /// Registers the CGUI validation code.
        /// 
        /// Calling this function will start the CGUI validation needed before
        /// starting the core.
        /// </remarks>
        /// <param name="code">The type of the validation code required for validating the CGUI that is communicating with the Core.</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void cguivalidation_f(Int32 code);
        
       
        /// <remarks>
        /// Sends a command to the core.
        /// 
        /// When the core session is running then this function will be used to send commands to the Core following this 
        /// communication flow:
        /// 
        ///     1. Send 'cguivalidation' command to the Core to notify that the CGUI is indeed valid
        ///     2. Send 'main' command to the Core to load and start the model
        ///     3. CGUI gets commands (encapsulated in messages)
        ///     4. Send 'init' command to the Core to notify that the initialization process can start
        ///     5. Send 'write__csv <Filename.CSV> <Variable List>' to the Core to notify that the variables defined in the variable list will be written to the csv file. This step is optional.
        ///     6. Send 'init__model' command to the Core to notify that the initialization process has started.
        ///     7. Send 'datacomm__initparam' to the Core to notify that the initialization parameters are successfully initialized.
        ///     8. Send 'exit' to the Core to notify that the initialization process has finished.
        ///     9. Send set <variablename> <stringparam> to the Core to set for instance a new variation to the variant variables.
        ///     10. Send 'simulator__reset' to the Core to notify the Core that the case will be reset for a new simulation.
        ///     11. Send 'simulator__run <finish time> <finishtimeflag> <finishflag>' to the Core to notify the Core that the simulation (transient or steady-state analysis) will be started with the given inputs. 
        /// </remarks>
        /// <param name="handle">The handle for the core</param>
        /// <param name="command">The command to send</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void csumo_command_f(IntPtr handle, IntPtr command);

        /// <remarks>
        /// Makes a new core.
        /// </remarks>
        /// <returns>Returns a new handle for the core</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr csumo_create_f();

        /// <remarks>
        /// Registers a callback function for the given core to perform datacomm communication.
        /// 
        /// The callback function will be called by the core whenever a communication hook-up has been triggered to perform data communication.
        /// 
        /// This function is called when loading a model.
        /// </remarks>
        /// <param name="handle">The handle of the core for which the callback function is needed to register</param>
        /// <param name="callback">The callback function</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void csumo_datacomm_register_f(IntPtr handle, CallBackFunctionC callback);
        
        
        /// <summary>
        /// Выдаёт размерность и типы переменных
        /// </summary>
        /// <param name="handle">указатель на ядро</param>
        /// <param name="size">указатель на размер возвращаемого массива</param>
        /// <returns>указатель на массив</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate int* csumo_get_variable_types_f(IntPtr handle, int* size);

        /// <remarks>
        /// Gets all the variables in the core.
        /// 
        /// This function is called when loading a model.
        /// </remarks>
        /// <param name="handle">Handle to the core</param>
        /// <param name="delimiter">Ascii code of the delimiter to be used between variable names in the string</param>
        /// <returns>List of variables</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr csumo_get_variables_f(IntPtr handle, byte delimiter);
        
        /// <remarks>
        /// Speaks for itself.
        /// 
        /// First argument is handle to core
        /// </remarks>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void csumo_handled_f(IntPtr handle);
        
        /// <summary>
        /// Gets the value of a given variable as a string.
        /// 
        /// Second argument is variable fullname
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr csumo_var_get_f(IntPtr handle, IntPtr varname);
        
        /// <summary>
        /// Starts a core session
        /// 
        /// Second argument: 0/1 for single or multithreaded operation
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void csumo_start_core_session_f(IntPtr handle, Int16 septhread);

        /// <summary>
        /// Gets the dimension variables of a given variable.
        /// 
        /// Second argument is variable fullname, Third is delimiter
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr csumo_var_get_dimension_variables_f(IntPtr handle, IntPtr name, char delimiter);

        /// <remarks>
        /// Gets a float value (actually an arbitrary precision number string) from an array variable at the specified index.
        /// 
        /// The position number of the arrayvariable that should be read out. 
        ////The position number can be retrieved through the function csumo_get_variables and csumo_get_variable_types.
        ////The array variable should be a PVTNUMBERARRAY PVTREALARRAY or PVTINTEGERARRAY.
        ////
        ////The type of the arraybase is  register_variable<  PVTNUMBER >  arraybase
        ////in case of an REAL array the function returns the arraybase[elementpos]
        ////in case of an INTEGER array the function returns the (long)arraybase[elementpos]
        ////in case of an BOOLEAN array the function returns (for example) 1.0 or 0.0 (boolean true or false)
        /// 
        /// </remarks>
        /// <param name="handle">The handle of the core.</param>
        /// <param name="pos">position of the array variable.</param>
        /// <param name="elementPos">position of the index in the array</param>
        /// <returns>The array value</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate double csumo_var_get_pvtarray_pos_f(IntPtr handle, int pos, int elementPos);

        /// <remarks>
        /// Should be straight forward.
        /// </remarks>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate double csumo_var_get_time_double_f(IntPtr handle);

        /// <remarks>
        /// Sets the name of the initial mode node, the initialmodenode that should be read.
        /// 
        /// The function should be used before sending the run command
        /// </remarks>
        /// <param name="handle">The handle of the core</param>
        /// <param name="mode">Initial mode</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void csumo_set_initial_mode_f(IntPtr handle, IntPtr mode);

        /// <remarks>
        /// Returns the number of elements in the given array.
        /// 
        /// This function is called when loading a model.
        /// </remarks>
        /// <param name="handle">The handle to the core</param>
        /// <param name="name">Variable name</param>
        /// <returns>The number of elements in the given array</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int csumo_var_get_pvtarray_size_f(IntPtr handle, IntPtr name);
        
        /// <remarks>
        /// Returns the number of elements in an array given its position.
        /// </remarks>
        /// <param name="handle">Handle to the core</param>
        /// <param name="pos">Arrayvariable position</param>
        /// <returns>The number of elements in the array</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int csumo_var_get_pvtarray_size_pos_f(IntPtr handle, int pos);

        /// <remarks>
        /// Returns all the messages since the last call to this function and resets the message buffer.
        /// 
        /// csumo_messages_get_last can be used in case you're only interested in the last message.
        /// 
        /// This is used to get the available messages in the message panel.
        /// </remarks>
        /// <param name="handle">Handle to the core</param>
        /// <param name="delimiter">Ascii code of the delimiter to be used between messages in the string</param>
        /// <returns>The messages</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr csumo_messages_get_all_f(IntPtr handle, char delimiter);

        /// <remarks>
        /// Returns the double value that is stored at a specific position.
        /// 
        /// The data has to be retrieved before executing this function
        /// </remarks>
        /// <param name="handle">The handle of the core.</param>
        /// <param name="pos">The position number of the variable that should be read out. The position number can be retrieved through the function csumo_get_variables</param>
        /// <returns>Double value</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate double csumo_var_get_pvt_pos_f(IntPtr handle, int pos);
        
        /// <remarks>
        /// Returns the 64 bit integer value that is stored at a specific position.
        /// </remarks>
        /// <param name="handle">The handle of the core.</param>
        /// <param name="pos">The position number of the variable that should be read out. The position number can be retrieved through the function csumo_get_variables</param>
        ///<returns>64bit integer value</returns> 
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate long csumo_var_get_int_pos_f(IntPtr handle, int pos);

        /// <remarks>
        /// Loads a model given the full filename.
        /// 
        /// When a model got loaded it's automatically registered and started
        /// </remarks>
        /// <param name="handle">The core's handle</param>
        /// <param name="name">The model's filename</param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int csumo_model_load_f(IntPtr handle, IntPtr name);
        
        /// <remarks>
        /// Unloads the model from the core.
        /// </remarks>
        /// <param name="handle">Handle to the core to unload the model from</param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int csumo_model_unload_f(IntPtr handle);
        
        /// <remarks>
        /// Returns the unit of a given variable.
        /// 
        /// This function is called when loading a model.
        /// </remarks>
        /// <param name="handle">Handle to the core</param>
        /// <param name="name">Name of the variable</param>
        /// <returns>The unit of the variable</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr csumo_model_get_variable_info_unit_f(IntPtr handle, IntPtr name);

        /// <remarks>
        /// Checks whether the license is valid based on the license check code and the license file.
        /// 
        /// Constants:
        ///     #define LICENSE_VALID               0
        ///     #define LICENSE_ERROR__OUTOFDATE    1      
        ///     #define LICENSE_FILE_NOT_FOUND      2      
        ///     #define LICENSE_FILE_CORRUPT        3      
        ///     #define LICENSE_MACHINE_INVALID     4      
        ///     #define LICENSE_INTERNAL_ERROR      5      
        ///     #define LICENSE_FILE_INVALID        6  
        /// </remarks>
        /// <param name="handle">Handle to the core</param>
        /// <param name="name">Name of the license file.</param>
        /// <returns>TRUE if license valid else FALSE</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate short csumo_license_is_valid_f(IntPtr handle, IntPtr name);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr csumo_license_info_f(IntPtr handle);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int csumo_int_handled_f(IntPtr handle);

        /// <summary>
        /// Warning: do not use as a boolean: its 1 for valid, 0 for invalid.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int csumo_license_is_active_f(IntPtr handle);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int csumo_license_update_dongle_f(IntPtr handle, IntPtr filename);

        /// <summary>
        /// Checks if the model is intact at any given time from the start to the end of the program.
        /// 
        /// Returns 1 if intact, 0 if not.
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int16 csumo_model_intact_f(IntPtr handle);
        #endregion

        #region Properties
        /// <summary>
        /// The last error that occurred in the Sumo core.
        /// </summary>
        public string LastError { get; protected set; }

        /// <summary>
        /// Resets the last error that occured.
        /// </summary>
        public void ResetError()
        {
            // Cleared to empty, not null.
            LastError = String.Empty;
        }

        /// <summary>
        /// The path to the model file that is loaded
        /// </summary>
        public string ModelFile { get; protected set; }
        
        /// <summary>
        /// Namespace delimiter.
        /// This is a string that separates the different names in the full (long) names of variables.
        /// </summary>
        public String NameSpaceDelimiter
        {
            // The value must not be empty or null, because FillVariableDictionary uses it in
            // LastIndexOf and Length.
            get { return _nsdelimit; }
            set { _nsdelimit = value; }
        }

        /// <summary>
        /// Gets a dictionary of all variables in the core.
        /// 
        /// Variable names are held in the keys.
        /// </summary>
        public Dictionary<String, Variable> Variables { get; private set; }

        public ModelLoadedStatus ModelLoaded { get; set; }

        public bool CoreLoaded { get; set; }

        #endregion

        // DataComm is triggered whenever there is a datacomm hookup 
        public Event DataComm = new Event(true);
        
        // SimFinished is triggered when the simulation is finished
        public Event SimFinished = new Event(true);

        // CoreMessages is triggered when there are new messages to be displayed.
        public Event<StringEventArgs> CoreMessages = new Event<StringEventArgs>(true);

        // CoreMessagesPreview is triggered when there are new messages to be displayed. 
        public Event<StringEventArgs> CoreMessagesPreview = new Event<StringEventArgs>(true);

        // BeforeCommandSent event is triggered whenever a command gets sent to the core. Can be useful but note that its not a thread-safe during initialization phase.
        public Event<StringEventArgs> BeforeCommandSent = new Event<StringEventArgs>(true);


        #region Interop
        /// <summary>
        /// Sends a new command to the Core
        /// </summary>
        /// <param name="command">Command to send to the core</param>
        public void CSumo_Command_Send(string command) 
        {
            // Raised before the command is encoded or sent, on the caller's thread; handlers see
            // every command, including the "exit" sent by Stop.
            BeforeCommandSent.Invoke(this, new StringEventArgs(command));
            unsafe
            {
                // Convert the string to C-string (null terminated)
                fixed (Byte* bPtr = _encoding.GetBytes(command + "\0"))
                {
                    SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Send command: " + command);
                    _csumo_command_send(_corehandle, (IntPtr)bPtr);
                }
            }
        }

        /// <summary>
        /// Sends a new command to the Core and blocks until the execution is finished.
        /// </summary>
        /// <param name="command">Command to send to the core</param>
        public void CSumo_Command_Send_Blocking(string command)
        {
            BeforeCommandSent.Invoke(this, new StringEventArgs(command));
            // Convert the string to C-string (null terminated)
            unsafe
            {
                // GetBytes produces no terminating zero byte, so one is appended to the text.
                fixed (Byte* bPtr = _encoding.GetBytes(command + "\0"))
                {
                    SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Send command: " + command);
                    _csumo_command_send_blocking(_corehandle, (IntPtr)bPtr);
                }
            }
        }

        /// <summary>
        /// Starts a new session with the Core
        /// </summary>
        /// <param name="separatethread"> Whether it should be ran as a new Thread on the core</param>
        private void CSumo_Start_Core_Session(Boolean separatethread)
        {
            try
            {
                Int16 septhread = 0;
                if (separatethread)
                {
                    septhread = 1;
                }

                SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Starting core session" + (separatethread ? " (separate thread)" : ""));
                _csumo_start_core_session(_corehandle, septhread);
                SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Start core session call returned");
            }
            catch (Exception e)
            {
                SumoLogger.LogException(e);
            }
        }

        /// <summary>
        /// Registers callbackfunction to the core.
        /// Called by the core to 'callback' to a certain function/ event
        /// </summary>
        /// <param name="callback">The Callback function to use</param>
        private void CSumo_Datacomm_Register(CallBackFunctionC callback)
        {
            if (pDll != IntPtr.Zero)
            {
                if (_csumo_datacomm_register != null)
                {
                    SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Data comm register");
                    _csumo_datacomm_register(_corehandle, callback);
                }
            }
        }

        /// <summary>
        /// Registers callbackfunction to the core.
        /// Called by the core to 'callback' when there are new messages from the core
        /// </summary>
        /// <param name="callback">The Callback function to use</param>
        private void CSumo_Message_Register(CallBackFunctionC callback)
        {
            if (pDll != IntPtr.Zero)
            {
                if (_csumo_datacomm_register != null)
                {
                    SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Message register");
                    _csumo_message_callback_register(_corehandle, callback);
                }
            }
        }

        /// <summary>
        /// Registers callbackfunction to the core.
        /// Called by the core to 'callback' when the simulation is finished
        /// </summary>
        /// <param name="callback">The Callback function to use</param>
        private void CSumo_SimulationFinished_Register(CallBackFunctionC callback)
        {
            if (pDll != IntPtr.Zero)
            {
                if (_csumo_datacomm_simulation_finished_register != null)
                {
                    SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Simulation Finished register");
                    _csumo_datacomm_simulation_finished_register(_corehandle, callback);
                }
            }
        }

        /// <summary>
        /// Gets the list of Variables from the core's dll.
        /// </summary>
        /// <returns>List of variables' names</returns>
        public List<string> CSumo_Get_Variables()
        {
            if (pDll != IntPtr.Zero)
            {
                if (_csumo_get_variables != null)
                {
                    // Names come back separated by '|' and the buffer is not freed here. Returns
                    // null when the library is not loaded or the export is missing;
                    // FillVariableDictionary then fails on null.
                    IntPtr ptrVars = _csumo_get_variables(_corehandle, (byte)'|');
                    return PtrToStrList(ptrVars, (byte)'|');
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the value of the given variable from the model, as a string
        /// </summary>
        /// <param name="var">Name of the variable</param>
        /// <returns>Value of the variable, as a string</returns>
        public String CSumo_Var_Get(string var)
        {
            unsafe
            {
                fixed (Byte* bPtr = _encoding.GetBytes(var + "\0"))
                {
                    IntPtr res = _csumo_var_get(_corehandle, (IntPtr)bPtr);
                    return PtrToString(res);
                }
            }
        }
        
        /// <summary>
        /// Gets the array value using its position.
        /// </summary>
        /// <param name="pos">position of the arrayvariable</param>
        /// <param name="elementpos">the index in the array</param>
        /// <returns>array value</returns>
        [Obsolete("TODO: Stack Corruption")]
        public Double CSumo_Var_Get_PVTArray_Pos(Int32 pos, Int32 elementpos)
        {
            return _csumo_var_get_pvtarray_pos(_corehandle, pos, elementpos);
        }
        
        /// <summary>
        /// Gets a variable value at a given posistion.
        /// </summary>
        /// <param name="pos">Variables's position</param>
        /// <returns>Variable's value</returns>
        public Double CSumo_Var_Get_PVT_Pos(Int32 pos)
        {
            return _csumo_var_get_pvt_pos(_corehandle, pos);
        }

        /// <summary>
        /// Gets a variable value at a given posistion.
        /// </summary>
        /// <param name="pos">Variables's position</param>
        /// <returns>Variable's value</returns>
        public Int64 CSumo_Var_Get_Int_Pos(Int32 pos)
        {
            return _csumo_var_get_int_pos(_corehandle, pos);
        }

        /// <summary>
        /// Gets a variable's unit
        /// </summary>
        /// <param name="variable">Name of the variable</param>
        /// <returns>Variable's unit</returns>
        public String CSumo_Model_Get_Variable_Info_Unit(String variable)
        {
            unsafe
            {
                // Convert the string to C-string (null terminated)
                fixed (Byte* bPtr = _encoding.GetBytes(variable + "\0"))
                {
                    IntPtr res = _csumo_model_get_variable_info_unit(_corehandle, (IntPtr)bPtr);
                    return PtrToString(res);
                }
            }
        }

        /// <summary>
        /// Destroys a core, removes the core's handle from the core-list and frees the memory
        /// </summary>
        public void CSumo_Destroy()
        {
            if (pDll != IntPtr.Zero && _csumo_destroy != null)
            {
                SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Destroying core handle ...");
                _cores.Remove(_corehandle);
                _csumo_destroy(_corehandle);
                SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Core handle destroyed");
            }
        }

        /// <summary>
        /// Waits for the core to finish
        /// </summary>
        public void CSumo_WaitForFinished()
        {
            if (pDll != IntPtr.Zero && _csumo_wait_for_finished != null)
            {
                SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Waiting for core to finish ...");
                _csumo_wait_for_finished(_corehandle);
                SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Core finished");
            }
        }

        /// <summary>
        /// Forces the core to finish (Killing the process)
        /// </summary>
        public void CSumo_Kill()
        {
            if (pDll != IntPtr.Zero && _csumo_kill != null)
            {
                SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Killing core ...");
                _csumo_kill(_corehandle);
                SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Core killed");
            }
        }


        /// <summary>
        /// Gets the time (A double) from the core
        /// </summary>
        /// <returns>double type time variable from the core</returns>
        public Double CSumo_Var_Get_Time_Double()
        {
            return _csumo_var_get_time_double(_corehandle);
        }

        /// <summary>
        /// Gets the time (An Int) from the core.
        /// </summary>
        /// <returns>Integer time stamp</returns>
        public Int32 CSumo_Var_Get_Time_Int()
        {
            return _csumo_var_get_time_int(_corehandle);
        }

        /// <summary>
        /// Sets the initial mode for the core.
        /// </summary>
        /// <param name="mode">The mode to set</param>
        public void CSumo_Set_Initial_Mode(string mode)
        {
            unsafe
            {
                fixed (Byte* bPtr = _encoding.GetBytes(mode + "\0"))
                {
                    SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Setting core initial mode: " + mode + " ...");
                    _csumo_set_initial_mode(_corehandle, (IntPtr)bPtr);
                    SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Core mode set");
                }
            }
        }

        /// <summary>
        /// Gets all the messages of the Core
        /// </summary>
        /// <returns>A string consisting of all the messages</returns>
        private String CSumo_Messages_Get_All()
        {
            if (pDll != IntPtr.Zero)
            {
                if (_csumo_messages_get_all != null)
                {
                    // Messages come back joined by '#'. This call also empties the core's message
                    // buffer, so every batch is read only once and goes straight to the events.
                    IntPtr messages = _csumo_messages_get_all(_corehandle, '#');
                    // Read with free false, so this buffer is not released here.
                    return PtrToString(messages, false);
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Loads a model into the core.
        /// </summary>
        /// <param name="model">Model DLL</param>
        /// <returns>0 if success , -1 if there are errors, 3 if there are lost connections to the core.</returns>
        private int CSumo_Model_Load(String model)
        {
            unsafe
            {
                fixed (Byte* bPtr = _encoding.GetBytes(model + "\0"))
                {
                    SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Loading model: " + model + " ...");
                    Int32 ret = _csumo_model_load(_corehandle, (IntPtr)bPtr);
                    SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Modelloading return value: " + ret);
                    return ret;
                }
            }
        }
        
        /// <summary>
        /// Unloads the model from the core.
        /// </summary>
        private Int32 CSumo_Model_Unload()
        {
            SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Unloading model ...");
            int ret = _csumo_model_unload(_corehandle);
            SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Model unloaded");
            return ret;
        }

        /// <summary>
        /// Checks if the license in the given file is valid.
        /// </summary>
        /// <param name="fileName">License filename</param>
        /// <returns>True if the license is valid</returns>
        public bool CSumo_License_Is_Valid(String fileName)
        {
            unsafe
            {
                fixed (Byte* bPtr = _encoding.GetBytes(fileName + "\0"))
                {
                    SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Checking license file: " + fileName);
                    // The native call returns a short and only 1 counts as valid; every other
                    // value, including the listed error codes, gives false.
                    bool valid = _csumo_license_is_valid(_corehandle, (IntPtr)bPtr) == 1;
                    SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "License valid:" + (valid ? "Yes" : "No"));
                    return valid;
                }
            }
        }

        /// <summary>
        /// Returns a detailed string of about the license.
        /// </summary>
        /// <returns>Detailed information about the license</returns>
        public string CSumo_License_Is_Valid_Details()
        {
            return PtrToString(_csumo_license_is_valid_details(_corehandle), false);
        }

        /// <summary>
        /// Gets the machine's id.
        /// </summary>
        /// <returns>machine id</returns>
        public string CSumo_License_Machine_Identification_Code()
        {
            return PtrToString(_csumo_license_machine_identification_code(_corehandle), false);
        }

        /// <summary>
        /// Gets the license's start date.
        /// </summary>
        /// <returns>license's start date</returns>
        public string CSumo_License_Get_StartDate()
        {
            return PtrToString(_csumo_license_get_startdate(_corehandle), false);
        }

        /// <summary>
        /// Gets the end date.
        /// </summary>
        /// <returns>The license's end date</returns>
        public string CSumo_License_Get_EndDate()
        {
            return PtrToString(_csumo_license_get_enddate(_corehandle), false);
        }

        /// <summary>
        /// Gets the licsense's type.
        /// </summary>
        /// <returns>Type of the license</returns>
        public string CSumo_License_Get_LicenseType()
        {
            return PtrToString(_csumo_license_get_licensetype(_corehandle), false);
        }

        /// <summary>
        /// Gets the license's error code.
        /// Error codes:
        ///  #define LICENSE_ERROR__OUTOFDATE    1      
        ///  #define LICENSE_FILE_NOT_FOUND      2      
        ///  #define LICENSE_FILE_CORRUPT        3      
        ///  #define LICENSE_MACHINE_INVALID     4      
        ///  #define LICENSE_INTERNAL_ERROR      5      
        ///  #define LICENSE_FILE_INVALID        6  
        /// </summary>
        /// <returns>error code 0 if ok</returns>
        public int CSumo_License_Get_ErrorCode()
        {
            return _csumo_license_get_errorcode(_corehandle);
        }

        /// <summary>
        /// Returns the license's active state as reported by the core.
        /// </summary>
        /// <returns></returns>
        public int CSumo_License_Is_Active()
        {
            // Returns the raw int from the core; per the delegate's note, 1 means valid and 0
            // invalid, so it is not a boolean.
            return _csumo_license_is_active(_corehandle);
        }

        /// <summary>
        /// Updates the dongle informations.
        /// </summary>
        /// <param name="filename">File to update the dongle with</param>
        /// <returns>Return code of the operation</returns>
        public int CSumo_License_Update_Dongle(String filename)
        {
            unsafe
            {
                // Convert the string to C-string (null terminated)
                fixed (Byte* bPtr = _encoding.GetBytes(filename + "\0"))
                {
                    return _csumo_license_update_dongle(_corehandle, (IntPtr)bPtr);
                }
            }
        }

        /// <summary>
        /// Executes the 'cguivalidation' command which is required by the core.
        /// </summary>
        /// <param name="code">Code given by algorithm</param>
        public void CGUIValidation(int code)
        {
            _cguivalidation(code);
        }
        #endregion

        #region Utility functions
        private void FatalLoadingError(string s)
        {
            LastError = s;
            SumoLogger.LogFatal(LogCategory.CORE_COMMUNICATION, "Loading core failed: " + LastError);
        }

        /// <summary>
        /// Converts a pointer to a UTF8-encoded 0-terminated C-style string to a C# string.
        /// </summary>
        /// <param name="pointer">pointer to string</param>
        /// <param name="free">deallocate this pointer</param>
        /// <returns>Managed string</returns>
        private String PtrToString(IntPtr pointer, Boolean free = true)
        {
            var listbytes = new List<Byte>();
            unsafe {
                if (pointer == IntPtr.Zero)
                {
                    return "";
                }

                byte* bPtr = (byte*)pointer.ToPointer();
                int i = 0;
                while (*(bPtr + i) != 0)
                {
                    listbytes.Add(*(bPtr + i));
                    ++i;
                }
            }

            // Convert to C# string
            string tmp = _encoding.GetString(listbytes.ToArray());

            // Release the pointer
            if (free && tmp != "")
            {
                _csumo_free_array(pointer);
            }

            return tmp;
        }

        /// <summary>
        /// Converts a pointer to a UTF8-encoded 0-terminated C-style string to a C# List of strings.
        /// </summary>
        /// <param name="pointer">Pointer to UTF8 string of strings</param>
        /// <param name="delimiter">string delimiter to split the strings</param>
        /// <param name="free">deallocate this pointer</param>
        /// <returns>Managed list of strings</returns>
        private List<String> PtrToStrList(IntPtr pointer, byte delimiter, Boolean free = false)
        {
            List<Byte> listbytes = new List<Byte>();
            List<String> listnames = new List<String>();
            unsafe {
                byte* bPtr = (byte*)pointer.ToPointer();
                if (bPtr != null)
                {
                    // Read the string of the format name1delimname2delimname3
                    // and split it into different names.
                    int i = 0;
                    while (*(bPtr + i) != 0)
                    {
                        if (*(bPtr + i) == delimiter)
                        {
                            listnames.Add(_encoding.GetString(listbytes.ToArray()));
                            listbytes.Clear();
                        }
                        else
                            listbytes.Add(*(bPtr + i));

                        ++i;
                    }
                }
            }

            if (listbytes.Count > 0)
            {
                listnames.Add(_encoding.GetString(listbytes.ToArray()));
            }

            // Release the pointer
            if (free && listnames.Count > 0)
            {
                _csumo_free_array(pointer);
            }

            return listnames;
        }

        private List<String> CSumo_Var_Get_Dimension_Variables(String name)
        {
            unsafe
            {
                fixed (Byte* bPtr = _encoding.GetBytes(name + "\0"))
                {
                    IntPtr ptrDims = _csumo_var_get_dimension_variables(_corehandle, (IntPtr)bPtr, '|');
                    return PtrToStrList(ptrDims, (byte)'|', false);
                }
            }
        }

        /// <summary>
        /// Matches three native results by index: the name list, the types array and the positions
        /// array. It assumes all three have the same order and at least as many entries as there
        /// are names. The size out-parameter is written by both native calls and is never read
        /// here.
        /// </summary>
        private void FillVariableDictionary() {
            List<string> variables = CSumo_Get_Variables();
            Variables = new Dictionary<string, Variable>();
            unsafe
            {
                var size = new int[1];
                fixed (int* pSize = size) {
                    int* pInt = _csumo_get_variable_types(_corehandle, pSize);
                    int* pPos = _csumo_get_variable_positions(_corehandle, pSize);
                    int count = 0;
                    foreach (string var in variables) {
                        Variable variable = new Variable(this) {
                            FullName = var,
                            intType = pInt[count]
                        };
                        variable.Owner = this;
                        // Type codes 0 to 4 are cast straight to CType_e. Any other code marks the
                        // variable Unknown with ArrayIndex -1.
                        if (pInt[count] >= 0 && pInt[count] < 5) {
                            variable.Type = (CType_e)pInt[count];
                            variable.ArrayIndex = pPos[count];
                            if (variable.Type == CType_e.REALARRAY) {
                                fixed (Byte* bPtr = _encoding.GetBytes(variable.FullName + "\0"))
                                {
                                    variable.Sizes.Add(_csumo_var_get_pvtarray_size(_corehandle, (IntPtr)bPtr));
                                }
                                variable.DimensionVariables.AddRange(CSumo_Var_Get_Dimension_Variables(variable.FullName));
                                // A REALARRAY with no dimension variables and one element is
                                // treated as a scalar REAL. FixSize still runs on it afterwards.
                                if (variable.DimensionVariables.Count == 0 && variable.Sizes[0] == 1)
                                {
                                    variable.Type = CType_e.REAL;
                                }
                                variable.FixSize();
                            }
                        } else {
                            variable.Type = CType_e.Unknown;
                            variable.ArrayIndex = -1;
                        }
                        // The short name is the text after the last delimiter. With the default
                        // "__", "a__b__c" gives "c", and a name without the delimiter is kept
                        // whole.
                        int last = var.LastIndexOf(NameSpaceDelimiter);
                        variable.FormattedName = variable.Name = last < 0 ? var : var.Substring(last + NameSpaceDelimiter.Length);
                        variable.NameIndex = count;
                        Variables[var] = variable;
                        count++;
                    }
                    // Both native arrays are handed back to the core's allocator once every entry
                    // has been read; no element may be read after this point.
                    _csumo_free_array(new IntPtr(pInt));
                    _csumo_free_array(new IntPtr(pPos));
                }
            }
        }
        #endregion

        #region Interop callbackfunction
        // DataComm triggers a function call whenever there is a datacomm hookup order by the core.
        // This is a static function since the core cannot call an instance function.
        // This results in, that whenever the first core is created there will be a hook-up for all future cores (There is only one Callback function). Therefore we need to use a hashtable of cores to distinguish between the different cores.
        private static Dictionary<IntPtr, SumoCore> _cores = new Dictionary<IntPtr, SumoCore>();

        // Datacomm-Callback function
        private static int CallBackFunction(IntPtr handle) {
            // The core may already have been removed from this dictionary.
            if (_cores.ContainsKey(handle))
            {
                _cores[handle].DataComm.Invoke(_cores[handle], EventArgs.Empty);
                return 0;
            }
            return 0;
        }

        private static int SimFinishedCallBackFunction(IntPtr handle) {
            if (_cores.ContainsKey(handle))
            {
                //SimFinished only has to be called when the core message panel is loaded
                if ((int)_cores[handle].ModelLoaded >= 2 && _cores[handle].CoreMessages != null)
                {
                    _cores[handle].SimFinished.Invoke(_cores[handle], EventArgs.Empty);
                }
                return 0;
            }
            return 0;
        }
      
        //This functions is called if there are new messages
        private static Int32 MessageCallBackFunction(IntPtr handle) {
            if (_cores.ContainsKey(handle))
            {
                _cores[handle].ProcessMessages();
                return 0;
            }
            return 0;
        }

        // A callback function pointer
        static CallBackFunctionC _corecallback = null;
        static CallBackFunctionC _coremessagecallback = null;
        static CallBackFunctionC _coresimfinishedcallback = null;
        #endregion
        
        #region Wide variables

        #region interop
        private readonly UTF8Encoding _encoding = new UTF8Encoding();

        // Pointer to the DLL that contains the core
        private IntPtr pDll = IntPtr.Zero;

        // A handle to the core object (pointer to the object)
        private IntPtr _corehandle = IntPtr.Zero;
        private String _nsdelimit = "__";
        // Delegates of the getfunctions
        private csumo_create_f _csumo_create;
        private csumo_handled_f _csumo_destroy;
        private csumo_handled_f _csumo_kill;
        private csumo_handled_f _csumo_force_quit;
        private csumo_handled_f _csumo_wait_for_finished;
        private csumo_start_core_session_f _csumo_start_core_session;
        private csumo_command_f _csumo_command_send;
        private csumo_command_f _csumo_command_send_blocking;


        /// <summary>
        /// получение переменных
        /// </summary>
        private csumo_get_variables_f _csumo_get_variables;

        /// <summary>
        /// получение типов переменных
        /// </summary>
        private csumo_get_variable_types_f _csumo_get_variable_types;

        /// <summary>
        /// получение позиций переменных
        /// </summary>
        private csumo_get_variable_types_f _csumo_get_variable_positions;
        
        private csumo_datacomm_register_f _csumo_datacomm_register;
        private csumo_datacomm_register_f _csumo_message_callback_register;
        private csumo_datacomm_register_f _csumo_datacomm_simulation_finished_register;
        

        private csumo_var_get_f _csumo_var_get;
        private csumo_set_initial_mode_f _csumo_set_initial_mode;
        private csumo_var_get_time_double_f _csumo_var_get_time_double;
        private csumo_int_handled_f _csumo_var_get_time_int;
        private csumo_var_get_pvtarray_size_f _csumo_var_get_pvtarray_size;
        private csumo_var_get_pvtarray_size_pos_f _csumo_var_get_pvtarray_size_pos;
        private csumo_messages_get_all_f _csumo_messages_get_all;
        private csumo_var_get_pvt_pos_f _csumo_var_get_pvt_pos;
        private csumo_var_get_int_pos_f _csumo_var_get_int_pos;
        private csumo_model_load_f _csumo_model_load;
        private csumo_model_unload_f _csumo_model_unload;
        private csumo_model_get_variable_info_unit_f _csumo_model_get_variable_info_unit;
        private csumo_license_is_valid_f _csumo_license_is_valid;
        private csumo_license_info_f _csumo_license_machine_identification_code;
        private csumo_license_info_f _csumo_license_is_valid_details;
        private csumo_license_info_f _csumo_license_get_licensetype;
        private csumo_license_info_f _csumo_license_get_startdate;
        private csumo_license_info_f _csumo_license_get_enddate;

        /// <summary>
        /// LICENSE_VALID = 0
        /// LICENSE_ERROR__OUTOFDATE = 1
        /// LICENSE_FILE_NOT_FOUND = 2
        /// LICENSE_FILE_CORRUPT = 3
        /// LICENSE_MACHINE_INVALID = 4
        /// LICENSE_INTERNAL_ERROR = 5
        /// LICENSE_FILE_INVALID = 6
        /// </summary>
        private csumo_int_handled_f _csumo_license_get_errorcode;
        private csumo_license_update_dongle_f _csumo_license_update_dongle;
        private csumo_int_handled_f _csumo_license_is_active;
        private csumo_var_get_dimension_variables_f _csumo_var_get_dimension_variables;
        private csumo_var_get_pvtarray_pos_f _csumo_var_get_pvtarray_pos;
        private csumo_model_intact_f _csumo_model_intact;
        private cguivalidation_f _cguivalidation;
        
        // Frees memory allocated by the core
        private csumo_handled_f _csumo_free_array;
        #endregion inter

        private volatile bool _pendingInit = false;
        #endregion
       
        #region Public Functions
        public SumoCore() {
        }

    #region lib
    /// <summary>
    /// Loads the core  without initializing it.
    /// Calling this method will load the core into memory if needed and make a new object of it
    /// reusing the handle if the path was the same as the last time (handle per library, at least for now, so only one core can be in use at a time)
    /// </summary>
    /// <param name="path">Path to the core dll</param>
    /// <returns>True if core loaded, False if failed</returns>
    public Boolean LoadCore(string path)
        {
            CoreLoaded = false;
            //In case there is an older core loaded try to stop it first
            ModelLoaded = ModelLoadedStatus.NotLoaded;
            // An already loaded library is asked to exit and waited on first, so the old session
            // has finished before the new library is loaded.
            if (pDll != IntPtr.Zero)
            {
                Stop();
            }

            SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Loading core: " + path);
            ModelFile = path;
            // Restores the system default error mode before LoadLibrary.
            NativeMethods.SetErrorMode(NativeMethods.ErrorModes.SYSTEM_DEFAULT);
            pDll = NativeMethods.LoadLibrary(ModelFile);
            if (pDll == IntPtr.Zero)
            {
                LastError = "Cannot load DLL";
                SumoLogger.LogFatal(LogCategory.CORE_COMMUNICATION, LastError);
                return false;
            }

            // Any missing export throws InvalidOperationException out of GetFunction and stops the
            // load. pDll then stays loaded and the delegates set so far are kept.
            try
            {
                // Load the functions from the DLL
                _csumo_create = (csumo_create_f)NativeMethods.GetFunction(pDll, "csumo_create", typeof(csumo_create_f));
                _csumo_start_core_session = (csumo_start_core_session_f)NativeMethods.GetFunction(pDll, "csumo_start_core_session", typeof(csumo_start_core_session_f));
                _csumo_command_send = (csumo_command_f)NativeMethods.GetFunction(pDll, "csumo_command_send", typeof(csumo_command_f));
                _csumo_command_send_blocking = (csumo_command_f)NativeMethods.GetFunction(pDll, "csumo_command_send_blocking", typeof(csumo_command_f));
                _csumo_get_variables = (csumo_get_variables_f)NativeMethods.GetFunction(pDll, "csumo_get_variables", typeof(csumo_get_variables_f));
                _csumo_get_variable_types = (csumo_get_variable_types_f)NativeMethods.GetFunction(pDll, "csumo_get_variables_types", typeof(csumo_get_variable_types_f));
                _csumo_get_variable_positions = (csumo_get_variable_types_f)NativeMethods.GetFunction(pDll, "csumo_get_variables_positions", typeof(csumo_get_variable_types_f));
                _csumo_datacomm_register = (csumo_datacomm_register_f)NativeMethods.GetFunction(pDll, "csumo_datacomm_callback_register", typeof(csumo_datacomm_register_f));
                _csumo_message_callback_register = (csumo_datacomm_register_f)NativeMethods.GetFunction(pDll, "csumo_message_callback_register", typeof(csumo_datacomm_register_f));
                _csumo_datacomm_simulation_finished_register = (csumo_datacomm_register_f)NativeMethods.GetFunction(pDll, "csumo_datacomm_simulation_finished_register", typeof(csumo_datacomm_register_f));
                _csumo_var_get = (csumo_var_get_f)NativeMethods.GetFunction(pDll, "csumo_var_get", typeof(csumo_var_get_f));
                _csumo_var_get_dimension_variables = (csumo_var_get_dimension_variables_f)NativeMethods.GetFunction(pDll, "csumo_var_get_dimension_variables", typeof(csumo_var_get_dimension_variables_f));
                _csumo_var_get_pvtarray_pos = (csumo_var_get_pvtarray_pos_f)NativeMethods.GetFunction(pDll, "csumo_var_get_pvtarray_pos", typeof(csumo_var_get_pvtarray_pos_f));
                _csumo_destroy = (csumo_handled_f)NativeMethods.GetFunction(pDll, "csumo_destroy", typeof(csumo_handled_f));
                _csumo_var_get_time_double = (csumo_var_get_time_double_f)NativeMethods.GetFunction(pDll, "csumo_var_get_time_double", typeof(csumo_var_get_time_double_f));
                _csumo_var_get_time_int = (csumo_int_handled_f)NativeMethods.GetFunction(pDll, "csumo_var_get_time_int", typeof(csumo_int_handled_f));
                _csumo_model_get_variable_info_unit = (csumo_model_get_variable_info_unit_f)NativeMethods.GetFunction(pDll, "csumo_model_get_variable_info_unit", typeof(csumo_model_get_variable_info_unit_f));
                _csumo_wait_for_finished = (csumo_handled_f)NativeMethods.GetFunction(pDll, "csumo_wait_for_finished", typeof(csumo_handled_f));
                _csumo_set_initial_mode = (csumo_set_initial_mode_f)NativeMethods.GetFunction(pDll, "csumo_set_initial_mode", typeof(csumo_set_initial_mode_f));
                _csumo_var_get_pvtarray_size = (csumo_var_get_pvtarray_size_f)NativeMethods.GetFunction(pDll, "csumo_var_get_pvtarray_size", typeof(csumo_var_get_pvtarray_size_f));
                _csumo_var_get_pvtarray_size_pos = (csumo_var_get_pvtarray_size_pos_f)NativeMethods.GetFunction(pDll, "csumo_var_get_pvtarray_size_pos", typeof(csumo_var_get_pvtarray_size_pos_f));
                _csumo_messages_get_all = (csumo_messages_get_all_f)NativeMethods.GetFunction(pDll, "csumo_messages_get_all", typeof(csumo_messages_get_all_f));
                _csumo_var_get_pvt_pos = (csumo_var_get_pvt_pos_f)NativeMethods.GetFunction(pDll, "csumo_var_get_pvt_pos", typeof(csumo_var_get_pvt_pos_f));
                _csumo_var_get_int_pos = (csumo_var_get_int_pos_f)NativeMethods.GetFunction(pDll, "csumo_var_get_int_pos", typeof(csumo_var_get_int_pos_f));
                _csumo_model_load = (csumo_model_load_f)NativeMethods.GetFunction(pDll, "csumo_model_load", typeof(csumo_model_load_f));
                _csumo_model_unload = (csumo_model_unload_f)NativeMethods.GetFunction(pDll, "csumo_model_unload", typeof(csumo_model_unload_f));
                _csumo_force_quit = (csumo_handled_f)NativeMethods.GetFunction(pDll, "csumo_force_quit", typeof(csumo_handled_f));

                _csumo_model_intact = (csumo_model_intact_f)NativeMethods.GetFunction(pDll, "csumo_model_intact", typeof(csumo_model_intact_f));
                _csumo_license_is_valid = (csumo_license_is_valid_f)NativeMethods.GetFunction(pDll, "csumo_license_is_valid", typeof(csumo_license_is_valid_f));
                _csumo_license_is_valid_details = (csumo_license_info_f)NativeMethods.GetFunction(pDll, "csumo_license_is_valid_details", typeof(csumo_license_info_f));
                _csumo_license_machine_identification_code = (csumo_license_info_f)NativeMethods.GetFunction(pDll, "csumo_license_machine_identification_code", typeof(csumo_license_info_f));
                _csumo_license_get_licensetype = (csumo_license_info_f)NativeMethods.GetFunction(pDll, "csumo_license_get_licensetype", typeof(csumo_license_info_f));
                _csumo_license_get_startdate = (csumo_license_info_f)NativeMethods.GetFunction(pDll, "csumo_license_get_startdate", typeof(csumo_license_info_f));
                _csumo_license_get_enddate = (csumo_license_info_f)NativeMethods.GetFunction(pDll, "csumo_license_get_enddate", typeof(csumo_license_info_f));
                _csumo_license_get_errorcode = (csumo_int_handled_f)NativeMethods.GetFunction(pDll, "csumo_license_get_errorcode", typeof(csumo_int_handled_f));
                _csumo_license_update_dongle = (csumo_license_update_dongle_f)NativeMethods.GetFunction(pDll, "csumo_license_update_dongle", typeof(csumo_license_update_dongle_f));
                _csumo_license_is_active = (csumo_int_handled_f)NativeMethods.GetFunction(pDll, "csumo_license_is_active", typeof(csumo_int_handled_f));

                _csumo_free_array = (csumo_handled_f)NativeMethods.GetFunction(pDll, "csumo_free_array", typeof(csumo_handled_f));
               
                _cguivalidation = (cguivalidation_f)NativeMethods.GetFunction(pDll, "cguivalidation", typeof(cguivalidation_f));
            }
            catch (InvalidOperationException e)
            {
                FatalLoadingError(e.Message);
                return false;
            }

            // Release the old handle from the core list
            if (_corehandle != IntPtr.Zero)
            {
                _cores.Remove(_corehandle);
            }

            SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Core loaded");
            SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Creating core handle ...");
            // The new handle is created only after every export resolved. Variables is cleared
            // because any earlier dictionary belonged to the previous core.
            _corehandle = _csumo_create();
            SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Core handle created");
            // Registered before any callback registration or session start, so that callbacks
            // arriving for this handle find their instance.
            _cores[_corehandle] = this; //Save this instance into the hastable to be accessible from the other static callbackfunctions
            // The undo manager is pointed at this instance each time a core is loaded.
            UndoManager.Instance.Core = this; // the undomanager has to know about the new core
            Variables = null;
            CoreLoaded = true;
            return true;
        }

        /// <summary>
        /// Releases the previously loaded core from memory
        /// </summary>
        public void FreeCore()
        {
            // Only unloads the library; the core handle is not destroyed here and stays in the
            // static table.
            CoreLoaded = false;
            ModelLoaded = ModelLoadedStatus.NotLoaded;
            if (pDll != IntPtr.Zero)
            {
                SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Freeing core from memory ...");
                NativeMethods.FreeLibrary(pDll);
                pDll = IntPtr.Zero;
                SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Core free'ed");
            }
        }

        /// <summary>
        /// Stops the current model (if the model is loaded and calculating it will stop).
        /// 
        /// Sends the 'exit' command to the core and waits for it to finish.
        /// </summary>
        public void Stop()
        {
            // CoreLoaded is cleared even if the exit command fails. Exceptions from sending or
            // waiting are swallowed, so Stop does not throw.
            CoreLoaded = false;
            if (pDll != IntPtr.Zero)
            {
                try
                {
                    if (_csumo_command_send != null)
                    {
                        CSumo_Command_Send("exit");
                        CSumo_WaitForFinished();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public void ForceQuit()
        {
            SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "ForceQuit SumoCore");
            CoreLoaded = false;
            // When force quit is unavailable this only logs, but CoreLoaded has already been
            // cleared.
            if (pDll != IntPtr.Zero && _csumo_force_quit != null)
            {
                _csumo_force_quit(_corehandle);
            }
            else
            {
                SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Core's force quit is called but not available");
            }
        }
        #endregion
        
        #region in-depth
        public virtual InitModelReturnVal InitModel(string modeldll, Boolean separatethread)
        {
            //Do the checks if the model is ok.
            if (String.IsNullOrEmpty(modeldll))
                throw new ArgumentException("Model DLL argument is null or empty");

            ModelLoaded = ModelLoadedStatus.NotLoaded;

            // The delegates are held in static fields so the garbage collector cannot reclaim them
            // while native code keeps their function pointers. GC.KeepAlive by itself only extends
            // a lifetime up to the point of the call; the static field is what keeps them alive.
            if (_corecallback == null)
            {
                _corecallback = CallBackFunction;
                GC.KeepAlive(_corecallback);
            }

            if (_coremessagecallback == null)
            {
                _coremessagecallback = MessageCallBackFunction;
                GC.KeepAlive(_coremessagecallback);
            }

            if (_coresimfinishedcallback == null)
            {
                _coresimfinishedcallback = SimFinishedCallBackFunction;
                GC.KeepAlive(_coresimfinishedcallback);
            }

             // File existence and the size limit from the "ModelDll_MaxSize" INI key are checked
             // before any native call, so these two failures leave the core untouched.
             if (!SumoFileHandler.Exists(modeldll))
             {
                return InitModelReturnVal.MODELNOTFOUND;
             }

            var fiModeldll = new FileInfo(modeldll);
            if (fiModeldll.Length > INIManager.Instance.GetLong("ModelDll_MaxSize"))
            {
                return InitModelReturnVal.MODELTOOBIG;
            }

            // Load the model into the core
            _pendingInit = true;

            // Any non-zero return counts as failure. _pendingInit stays true in that case, which
            // is harmless, since only this method waits on it and the next call sets it again.
            if (CSumo_Model_Load(modeldll) != 0)
            {
                FatalLoadingError("Model could not be loaded.");
                return InitModelReturnVal.MODELLOADFAILED;
            }

            // Callbacks are registered after the model load and before the session starts, so
            // messages from start-up reach ProcessMessages.
            CSumo_Datacomm_Register(_corecallback);
            CSumo_Message_Register(_coremessagecallback);
            CSumo_SimulationFinished_Register(_coresimfinishedcallback);
            CSumo_Start_Core_Session(separatethread);

            // Busy-waits on the calling thread until ProcessMessages clears _pendingInit on seeing
            // one of the two start-up message codes; if the core never sends either code, this
            // loop never ends.
            while (_pendingInit) // wait until initialization is done. see also ProcessMessages()
            {
                Thread.Sleep(10);
            }
            // Checked only after the start-up wait has ended.
            int modelintact = _csumo_model_intact(_corehandle);
            if (modelintact == 0)
            {
                FatalLoadingError("Model not intact");
                return InitModelReturnVal.MODELCORRUPT;
            }
            // load all variables
            FillVariableDictionary();
            if (this.Variables == null)
            {
                FatalLoadingError("Can't parse variables");
                return InitModelReturnVal.VARIABLEFAILURE;
            }

            // Set only after every check has passed; on any earlier return ModelLoaded stays
            // NotLoaded.
            ModelLoaded = ModelLoadedStatus.Loaded;
            return InitModelReturnVal.OK;
        }

        /// <summary>
        /// Unloads the model.
        /// 
        /// This method is called when using XLsumo after a simulation has ran so that the model can be reloaded with different inputs.
        /// This also means that all the variables are stored elsewhere hold on to while unloading and loading the model.
        /// </summary>
        public virtual int UnloadModel()
        {
            // Marks the model unloaded even when there is no core handle. The native return value
            // is ignored and 0 is always returned.
            ModelLoaded = ModelLoadedStatus.NotLoaded;
            if (_corehandle != IntPtr.Zero)
            {
                CSumo_Model_Unload();
            }
            return 0;
        }

        public virtual void ProcessMessages()
        {
            String messages = CSumo_Messages_Get_All();
            //There are no messages therefore there is no need for triggering an event.
            if (string.IsNullOrEmpty(messages))
            {
                return;
            }

            // Only these two message codes end the start-up wait in InitModel; the check is a
            // substring match on the whole joined message text, and it only has effect while
            // _pendingInit is set.
            if (_pendingInit && (messages.Contains("530049") || messages.Contains("230075")))
            { 
            	//we did not find a better way to know when the model initialization is finished during start-up, hence the pending variable
                _pendingInit = false;
            }
            
            SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Messages:\n" + messages);

            // Trigger the event
            CoreMessagesPreview.Invoke(this, new StringEventArgs(messages));
            CoreMessages.Invoke(this, new StringEventArgs(messages)); 
        }

        /// <summary>
        /// Gets the unit of the given variable
        /// </summary>
        /// <param name="variable">The variable</param>
        /// <returns>The variable's unit</returns>
        public string GetUnit(Variable variable)
        {
            return CSumo_Model_Get_Variable_Info_Unit(variable.FullName);
        }

        /// <summary>
        /// Gets the variable.
        /// </summary>
        /// <param name="name">Variable name.</param>
        /// <returns></returns>
        public Variable GetVariable(string name)
        {
            // Lookup is by full name. Variables is null until a model has been initialised, so
            // calling this before then throws.
            if (Variables.ContainsKey(name))
            {
                return Variables[name];
            }

            return null;
        }
        #endregion
    }
    #endregion
}
