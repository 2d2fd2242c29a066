using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using PelleDor.Commands;
using PelleDor.LoggerUtils;
using PelleDor.Printers.Responses;
using PelleDor.Utils;
using static PelleDor.Commands.ParameterizedCommandBuilder;
using static PelleDor.Utils.Constants.CommandConstant;

namespace PelleDor.Printers
{
    /// <summary>
    /// The printer's global command set, keyed by the CommandConstant names. SG is not listed: an
    /// image goes through Print.
    /// </summary>
    public class LanrotorCommands : ICommands
    {
        public IReadOnlyDictionary<string, ICommand> Commands { get; }

        public LanrotorCommands(LanrotorAbstractConnectionModule module)
        {
            Commands = new[] { COMMAND_WO, COMMAND_DS, COMMAND_DT, COMMAND_DH, COMMAND_DB, COMMAND_DP, COMMAND_C,
                COMMAND_ZZ, COMMAND_MP, COMMAND_XT, COMMAND_PD, COMMAND_PC, COMMAND_PB, COMMAND_PA, COMMAND_PI,
                COMMAND_GZ, COMMAND_SZ, COMMAND_GT, COMMAND_ST, COMMAND_GL, COMMAND_GA, COMMAND_PT, COMMAND_PS,
                COMMAND_PN, COMMAND_DE, COMMAND_DC }
                .ToDictionary(id => id, id => (ICommand)new LanrotorCommand(id, module));
        }
    }

    public class LanrotorCommand : ICommand
    {
        private readonly LanrotorAbstractConnectionModule module;

        public string Id { get; }

        public LanrotorCommand(string id, LanrotorAbstractConnectionModule module)
        {
            Id = id;
            this.module = module;
        }

        public ICommandExecutor Execute()
        {
            return new LanrotorCommandExecutor(Id, module);
        }
    }

    /// <summary>
    /// Parameters by name: "length" (MP, SZ, DC, in mm), "time" (ST, DC), "index" (PA and PT "00".., PS
    /// 0..11), "address" (PI), "test" (PD) and "language" (DE), the last two as enum value or name.
    /// The callback gets the parsed reply, e.g. a DSResponse for DS, or the LanroTorResponse itself
    /// where the reply has no parser. The error callback gets the last exception after all tries.
    /// </summary>
    public class LanrotorCommandExecutor : ICommandExecutor
    {
        private readonly string id;
        private readonly LanrotorAbstractConnectionModule module;
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        private CommandResultCallback callback;
        private CommandErrorCallback errorCallback;
        private int retryCount;
        // -1 waits as long as the connection's own timeout lets the command run.
        private int timeoutMs = -1;

        public LanrotorCommandExecutor(string id, LanrotorAbstractConnectionModule module)
        {
            this.id = id;
            this.module = module;
        }

        public ICommandExecutor SetParameter(string name, bool value) => Set(name, value);

        public ICommandExecutor SetParameter(string name, int value) => Set(name, value);

        public ICommandExecutor SetParameter(string name, decimal value) => Set(name, value);

        public ICommandExecutor SetParameter(string name, string value) => Set(name, value);

        private ICommandExecutor Set(string name, object value)
        {
            parameters[name] = value;
            return this;
        }

        public ICommandExecutor SetCallback(CommandResultCallback callback)
        {
            this.callback = callback;
            return this;
        }

        public ICommandExecutor SetErrorCallback(CommandErrorCallback callback)
        {
            errorCallback = callback;
            return this;
        }

        public ICommandExecutor SetRetryCount(int count)
        {
            retryCount = count;
            return this;
        }

        public ICommandExecutor SetTimeout(long timeoutMs)
        {
            this.timeoutMs = (int)Math.Min(timeoutMs, int.MaxValue);
            return this;
        }

        /// <summary>
        /// Runs on a task: one try plus retryCount more while the reply is missing or fails.
        /// </summary>
        public void Start()
        {
            Task.Run(() =>
            {
                Exception error = null;
                for (int i = 0; i <= retryCount; i++)
                {
                    try
                    {
                        var command = Build() ?? throw new LanrotorException($"[{id}] invalid parameter");
                        var task = Task.Run(() => command.execute(module));
                        if (!task.Wait(timeoutMs))
                        {
                            error = new TimeoutException($"[{id}] no reply within {timeoutMs}ms");
                        }
                        else if (task.Result == null)
                        {
                            error = new TimeoutException($"[{id}] no reply");
                        }
                        else
                        {
                            var response = task.Result;
                            var parse = response.ResponseByte == null ? null : typeof(LanroTorResponse).GetMethod(id + "ResponseParse");
                            callback?.Invoke(this, parse?.Invoke(response, null) ?? response);
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        error = e is AggregateException || e is TargetInvocationException ? e.InnerException : e;
                    }
                    Logger.Error($"[{id}] try {i + 1} failed: {error.Message}");
                }
                errorCallback?.Invoke(this, error);
            });
        }

        private AbstractCommand Build()
        {
            switch (id)
            {
                case COMMAND_WO:
                    return new ParameterizedCommand(id, new Commands.ParameterData.WOParameterData(Global.WO_PARAMETER_HI, Global.WO_PARAMETER_LO));
                case COMMAND_MP:
                    return MPCommandBuilder(Convert.ToInt32(Get("length")));
                case COMMAND_SZ:
                    return SZCommandBuilder(Convert.ToDouble(Get("length")));
                case COMMAND_DC:
                    return DCCommandBuilder(Convert.ToDouble(Get("length")), Convert.ToInt32(Get("time")));
                case COMMAND_ST:
                    return STCommandBuilder(Convert.ToInt32(Get("time")));
                case COMMAND_PD:
                    return PDCommandBuilder(GetEnum<TestGraphEnum>("test"));
                case COMMAND_DE:
                    return DECommandBuilder(GetEnum<LanguageEnum>("language"));
                case COMMAND_PA:
                    return PACommandBuilder(Convert.ToString(Get("index")));
                case COMMAND_PT:
                    return PTCommandBuilder(Convert.ToString(Get("index")));
                case COMMAND_PS:
                    return PSCommandBuilder(Convert.ToByte(Get("index")));
                case COMMAND_PI:
                    return PICommandBuilder(default(MaterialInfoEnum), Convert.ToString(Get("address")));
                default:
                    return new GeneralCommand(id);
            }
        }

        private object Get(string name)
        {
            return parameters.TryGetValue(name, out var value) ? value : throw new LanrotorException($"[{id}] needs parameter {name}");
        }

        private T GetEnum<T>(string name)
        {
            var value = Get(name);
            return (T)(value is string s ? Enum.Parse(typeof(T), s) : Enum.ToObject(typeof(T), Convert.ToInt32(value)));
        }
    }
}
