using System.Collections.Generic;
using System.Linq;
using Sumo.Logic.Plants;
using Sumo.Logic.SystemCodes;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Xunit;

namespace Program.Tests.Charts
{
    /// <summary>
    /// Shares the engine collection, so these tests never run in parallel with other engine tests.
    /// </summary>
    [Collection("Engine")]
    public class DisplayParameterTreeTests
    {
        /// <summary>
        /// A plant of one tank (plus the plant-wide unit) with two parameters, of which only the
        /// volume is in the model.
        /// </summary>
        private static ProcUnit SmallPlant(ChartProject p)
        {
            // An empty conversion table, initialised before any unit name is converted.
            var sc = new SystemCode("");
            sc.SumoConv = new Dictionary<string, string>();
            HumanToAsciiConversion.Init(sc);
            // The plant-wide unit sits under key -1 with an empty name.
            p.Plant.Units[-1] = new ProcUnit { Name = "", Identifier = -1, Parent = p.Plant };
            var tank = new ProcUnit { Name = "Tank1", Identifier = 1, Parent = p.Plant };
            tank.Parameters = new ParameterCollection(tank, "Tank1 Parameters");
            tank.Parameters.Add(new Parameter { Key = "V", Symbol = "V", Name = "Volume", Decimals = 1 });
            tank.Parameters.Add(new Parameter { Key = "H", Symbol = "H", Name = "Height" });
            p.Plant.Units[1] = tank;
            return tank;
        }

        [Fact]
        public void Tree_of_a_small_plant_lists_its_units_and_variables()
        {
            using (var p = new ChartProject())
            {
                p.LoadModel();
                var tank = SmallPlant(p);

                var tree = new DisplayParameterTree();
                tree.FillInfo(p.Plant, null);
                var plant = tree.Root.Children.Single();
                Assert.Equal(DisplayNodeType.MajorCategory, plant.Category);
                var unit = tree.QuickJump[tank];
                Assert.Same(plant, unit.Parent);
                Assert.Equal(DisplayNodeType.ProcUnit, unit.Category);
                Assert.Equal("Tank1", unit.GetText());
                var vars = unit.Children.Single(c => c.Category == DisplayNodeType.Table).Children;
                // Full names join plant, unit, "param" and symbol; both parameters are listed, in
                // model or not.
                Assert.Equal(new[] { "Sumo__Plant__Tank1__param__V", "Sumo__Plant__Tank1__param__H" }, vars.Select(v => v.FullName).ToArray());
                Assert.Equal(new[] { "Volume", "Height" }, vars.Select(v => v.FormattedName).ToArray());
                Assert.Equal(1, vars[0].Decimals);

                var raw = new DisplayParameterTree();
                // The raw tree comes from the engine's variables, so only what the model holds
                // appears: T directly under the tank, and V alone under param.
                raw.FillRawInfo(p.Engine, p.Plant);
                var rawunit = raw.QuickJump[tank];
                Assert.Equal(DisplayNodeType.ProcUnit, rawunit.Category);
                Assert.Equal(new[] { "T" }, rawunit.Children.Where(c => c.Category == DisplayNodeType.Variable).Select(c => c.Symbol).ToArray());
                Assert.Equal("Sumo__Plant__Tank1__param__V", rawunit.Children.Single(c => c.FormattedName == "param").Children.Single().FullName);
            }
        }

        [Fact]
        public void Finalize_keeps_the_models_variables_drops_emptied_tables_and_names_the_variables()
        {
            using (var p = new ChartProject())
            {
                p.LoadModel();
                var tank = SmallPlant(p);
                var tree = new DisplayParameterTree();
                // Makes Finalize copy each kept node's FormattedName onto the engine variable,
                // checked at the end.
                tree.DefineVariableNames = true;
                tree.FillInfo(p.Plant, null);
                var unit = tree.QuickJump[tank];
                // A table whose only variable is not in the model; Finalize must remove the
                // variable and then the emptied table.
                var extra = new DisplayTreeNode { Category = DisplayNodeType.Table, FormattedName = "Gone", Parent = unit };
                extra.Children.Add(new DisplayTreeNode { Category = DisplayNodeType.Variable, FullName = "Sumo__Plant__Tank1__Nothing", Parent = extra });
                unit.Children.Add(extra);

                tree.Finalize(p.Engine);

                // H is not in the model either, so the parameter table keeps only V.
                var table = unit.Children.Single();
                Assert.Equal(new[] { "Sumo__Plant__Tank1__param__V" }, table.Children.Select(v => v.FullName).ToArray());
                Assert.Equal("Volume", p.Engine.Variables["Sumo__Plant__Tank1__param__V"].FormattedName);
            }
        }
    }
}
