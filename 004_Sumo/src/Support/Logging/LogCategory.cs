/*
 * Eleven log categories, GUI_OPERATION through SAVE, with default values 0 to 10.
 */
namespace Sumo.Support.Logging
{
    internal enum LogCategory
    {
        GUI_OPERATION,
        PLANT_OPERATION,
        CORE_COMMUNICATION,
        SETUP,
        PROJECT,
        ENGINE,
        EXCEPTION,
        PLUGIN,
        TEST,
        SLCOMPILER,
        SAVE
    }
}
