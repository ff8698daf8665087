using ELBELIA.Devices.Calibration;

namespace ELBELIA.Devices.Scripting
{
    /// <summary>
    /// A calibrator written as a class in a device calibration script (SMCalibrator.py,
    /// WeightCalibrator.py ...). The script runs with the device and logger in its scope; the class
    /// named in the configuration is made with no arguments and carries the calibrator's members
    /// (StartCalibration, CancelCalibration, CompleteCalibration, optionally TareOnCompletion and
    /// Advanced). Errors while loading the script are thrown from the constructor.
    /// </summary>
    public class ScriptedCalibrator : ICalibrator
    {
        private readonly PythonEngineWrapper _engine = new PythonEngineWrapper();
        private readonly object _instance;

        public ScriptedCalibrator(ScriptConfiguration configuration, string name, ScriptedDevice device)
        {
            Name = name;
            _engine.LoadAssembly(typeof(ScriptedCalibrator).Assembly);
            _engine.LoadAssembly(device.GetType().Assembly);
            foreach (var assembly in configuration.Assemblies)
            {
                _engine.LoadAssembly(assembly);
            }

            _engine.AddModulePath(configuration.ScriptDirectory);
            foreach (var path in configuration.ModulePaths)
            {
                _engine.AddModulePath(path);
            }

            var scope = _engine.CreateScope();
            scope.SetVariable("device", device);
            scope.SetVariable("logger", configuration.Logger);
            var header = _engine.CreateHeader();
            header.Add("from ELBELIA.Devices.Calibration import *");
            header.Add(configuration.Header);
            _engine.ExecuteAndWrapPython(() => header.Execute(scope));
            _engine.CreateScriptSourceFromFile(configuration.ScriptPath).Execute(scope);
            _instance = _engine.ExecuteAndWrapPython(() =>
            {
                var calibratorClass = scope.GetVariable(configuration.ClassName);
                return (object)calibratorClass();
            });
        }

        public string Name { get; }

        public bool TareOnCompletion => GetFlag(nameof(TareOnCompletion));

        public bool Advanced => GetFlag(nameof(Advanced));

        public CalibrationState StartCalibration()
        {
            return (CalibrationState)_engine.InvokeMember(_instance, nameof(StartCalibration));
        }

        public void CancelCalibration()
        {
            _engine.InvokeMember(_instance, nameof(CancelCalibration));
        }

        public void CompleteCalibration()
        {
            _engine.InvokeMember(_instance, nameof(CompleteCalibration));
        }

        private bool GetFlag(string memberName)
        {
            return _engine.TryGetMember(_instance, memberName, out var value) && value is bool flag && flag;
        }
    }
}
