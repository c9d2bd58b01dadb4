/*
 * Enumerations used by the engine. In CType_e some names share values: NumOfTypes, NONEXISTING and
 * Unknown_Empty are all 5, Unknown is 6, and CalculatedValue equals REAL at 0, so one switch
 * cannot list an alias beside its original. InitModelReturnVal and ModelLoadedStatus fix explicit
 * integer codes.
 */
namespace Sumo.Engine
{
    //-----------------------------------------------------------
    enum VariableType {
        System,Constant,Unit,UnitModel,Connector,ConnectorModel,Model,PlantWide,Debug,Undefined
    };
    //-----------------------------------------------------------
    enum CType_e { REAL, INT, BOOL, STRING, REALARRAY, NumOfTypes, Unknown, NONEXISTING = NumOfTypes, Unknown_Empty = NumOfTypes, CalculatedValue = REAL };

    //-----------------------------------------------------------
    enum InitModelReturnVal : int
    {
        OK = 0,
        MODELLOADFAILED = 1,
        VARIABLEFAILURE = 2,
        MODELNOTFOUND = 3,
        MODELTOOBIG = 4,
        MODELCORRUPT = 5
    };

    //-----------------------------------------------------------
    enum ModelLoadedStatus : int
    {
        NotLoaded = 0,
        Loaded = 1,
        Initialized = 2
    }
}
