/*
 * Read-only view of a parsed system code: unit converter, model options, constants, settings,
 * species and name conversion tables, and an MD5 check string; ISystemCodeParser builds one from a
 * file path.
 */
using System;
using System.Collections.Generic;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.Logic.SystemCodes
{
    interface ISystemCode
    {
        IUnitConverter UnitConverter { get; }
        ModelOptionTableCollection ModelOptions { get; }
        ParameterCollection Constants { get; }
        ParameterCollection Settings { get; }
        SpeciesConvCollection SpeciesConv { get; }
        Dictionary<String, String> SumoConv { get; }
        String MD5Check { get; }
    }

    interface ISystemCodeParser
    {
        ISystemCode Parse(String filePath);
    }
}
