#region Using

using System.Threading;
using Welbeza.Services.WindowsService.DashboardGenerator.DashboardCacheManager;
using Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon;

#endregion

namespace Welbeza.Services.WindowsService.DashboardGenerator
{
    /// <summary>
    /// Contents Each thread individual Data
    /// </summary>
    public class GeneratorThreadContextData
    {
        #region Public Declarations

        /// <summary>
        /// Used to hold Input data sent to the thread
        /// </summary>
        public readonly InputParameters InputData;
        /// <summary>
        /// Used to hold Output Data of thread
        /// </summary>
        public OutPutParameters OutputData;
        /// <summary>
        /// Used for the Await function
        /// </summary>
        internal ManualResetEvent WaitForMe;

        /// <summary>
        /// Creating the custom Delegate to solve all the generator level interdependecies
        /// </summary>
        /// <param name="Context"></param>
        public delegate void PluginFunction(object Context);

        /// <summary>
        /// Standard cache manager but will be defined by each individual generator
        /// </summary>
        public CacheManager Cachemanger;

        /// <summary>
        /// Assign the pre function to be executed before thread startup
        /// </summary>
        public PluginFunction PreExecutefunction;

        /// <summary>
        /// Assign the post function to be executed before thread completes execution
        /// </summary>
        public PluginFunction PostExecutefunction;


        /// <summary>
        /// Whether to enforce the task execution
        /// </summary>
        public bool EnforceExecution;

        
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes the Public Fields
        /// </summary>
        /// <param name="Inputdata">Input Dataset</param>
        /// <param name="OutputParameterCapacity">The output dataset size</param>
        /// <param name="Cachemanger"></param>
        public GeneratorThreadContextData(InputParameters Inputdata, int OutputParameterCapacity, ref CacheManager Cachemanger)
        {
            // A new context always starts unsignalled, so Wait blocks until the generator sets
            // WaitForMe. A context that is never run waits forever.
            InputData = Inputdata;
            OutputData = new OutPutParameters(OutputParameterCapacity);
            WaitForMe = new ManualResetEvent(false);
            EnforceExecution = false;
            this.Cachemanger = Cachemanger;
        }

        /// <summary>
        /// Creates a new Child context data based on the Parent OutPut data
        /// </summary>
        /// <param name="Inputdata"></param>
        /// <param name="OutputParameterCapacity"></param>
        /// <param name="Cachemanger"></param>
        /// <param name="OutPutdata"></param>
        public GeneratorThreadContextData(InputParameters Inputdata, int OutputParameterCapacity, ref CacheManager Cachemanger, ref OutPutParameters OutPutdata)
        {
            // This overload first creates a new output collection and then replaces it with the
            // parent's, so parent and child write to the same outputs and the capacity argument
            // has no effect.
            InputData = Inputdata;
            OutputData = new OutPutParameters(OutputParameterCapacity);
            WaitForMe = new ManualResetEvent(false);
            EnforceExecution = false;
            this.Cachemanger = Cachemanger;
            OutputData = OutPutdata;
        }

        #endregion

        #region public method
        /// <summary>
        /// Calls the  ManualResetEvent method
        /// </summary>
        public void Wait()
        {
            // The wait has no timeout. A generator that never signals leaves the calling remoting
            // thread blocked indefinitely.
            WaitForMe.WaitOne();
        }
        #endregion
    }
}
