/*
 * Adds moisture, test-weight, bulk-density and secondary-moisture plot data to the TPDO2 handling
 * for the H2 grain gage. The base constructor runs first and fills _plotDataHandlers and
 * _handlers. This constructor then registers extra diagnostic properties through AsDependency
 * against the gage's Moisture or TestWeight property, and appends twelve more handlers to the same
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices.VCG.Commands
{
    public class H2Tpdo2Command : Tpdo2Command
    {
        private readonly H2GrainGage _h2;

        public H2Tpdo2Command(H2GrainGage h2)
            : base(h2)
        {
            _h2 = h2;
            MoistureTareCheck.AsDependency(_h2.Moisture);
            TestWeightTareCheck.AsDependency(_h2.TestWeight);
            LoadCell3Volts.AsDependency(_h2.TestWeight);
            ProbeTemperature.AsDependency(_h2.Moisture);
            CTWEOP.AsDependency(_h2.TestWeight);
            UTWEOP.AsDependency(_h2.TestWeight);
            AbsoluteMoistureVolts.AsDependency(_h2.Moisture);
            OSCFrequency.AsDependency(_h2.Moisture);
            OSCVoltage.AsDependency(_h2.Moisture);
            BulkDensity.AsDependency(_h2.TestWeight);
            ChamberWeight.AsDependency(_h2.TestWeight);
            MoistureVoltage.AsDependency(_h2.Moisture);
            EmSupplyVoltage.AsDependency(_h2.Moisture);
            QValueTw.AsDependency(_h2.TestWeight);

            var handlers = new List<PlotDataHandler>
                {
                    new PlotMoistureTestWeightHandler(_h2),
                    new CycleMoistureTestWeightHandler(_h2),
                    new SubCycleMoistureTestWeightHandler(_h2),
                    new PlotBulkDensityHandler(_h2),
                    new CycleBulkDensityHandler(_h2),
                    new SubCycleDependencies1Handler(_h2),
                    new SubCycleDependencies2Handler(_h2),
                    new SubCycleDependencies3Handler(_h2),
                    new SubCycleBulkDensityHandler(_h2),
                    new PlotSecondaryMoistureHandler(_h2),
                    new CycleSecondaryMoistureHandler(_h2),
                    new SubCycleSecondaryMoistureHandler(_h2),
                };

            // The list is the one the base constructor created, so its weight handlers stay and
            // these twelve follow them.
            _plotDataHandlers.AddRange(handlers);

            // The dictionary built by the base constructor holds only the base handlers, so it is
            // rebuilt to route the new commands too. ToDictionary throws if two handlers report
            // the same Command.
            _handlers = _plotDataHandlers.ToDictionary(handler => handler.Command);
            Handlers = _plotDataHandlers;
        }
    }
}
