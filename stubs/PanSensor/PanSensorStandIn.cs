// Stand-in for the panoramic sensor side of the state machine, which 013's ProductPANDevice plays
// with a real sensor controller on the network. It answers the state machine's Open with Open and
// Close with Closed, and the options state's InitializeDataAcquisitionUserOptions with
// GoodTransaction, each answer sent from a worker thread as the sensor's own reply would be;
// other commands get no answer. It repeats its last Open or Close answer every second: the state
// machine sets the sensor's report aside when the panel connects later, and waits for the next
// one. Once the state machine is in acquisition setup, the open sensor reports itself stopped at
// its standard position, as the unit's sensor does there.
using System.Threading;
using SolriDor.Panoramic.Stm;
using SolriDor.ProductPAN;

namespace SolriDor.Stubs
{
    public class PanSensorStandIn : IStmCommunicableToStm<StmFromSensorEventArgs>, IStmCommunicableFromStm<StmToSensorEventArgs>
    {
        private StmSignalInType<StmFromSensorEventArgs> toStm;
        private StmSensorState? reported;
        private readonly Timer repeat;
        private readonly StmStateManager stm;

        public PanSensorStandIn(StmStateManager stm)
        {
            this.stm = stm;
            repeat = new Timer(state => Report(), null, 1000, 1000);
        }

        private void Report()
        {
            StmSensorState? state = reported;
            if (state == StmSensorState.Open && stm.LastSystemState.DriverState == StmDriverState.AcquisitionSetup)
            {
                state = StmSensorState.StopAtCurrentStandardPosition;
            }
            if (state.HasValue)
            {
                toStm(new StmFromSensorEventArgs { CurrentState = state.Value });
            }
        }

        public StmSignalInType<StmFromSensorEventArgs> SignalToStmHandler
        {
            set { toStm = value; }
        }

        public StmSignalOutType<StmToSensorEventArgs> SignalFromStmHandler
        {
            get { return OnCommand; }
        }

        private void OnCommand(StmToSensorEventArgs args)
        {
            StmSensorState answer;
            switch (args.CurrentCommand)
            {
                case StmCommandToSensor.Open:
                    answer = StmSensorState.Open;
                    break;
                case StmCommandToSensor.Close:
                    answer = StmSensorState.Closed;
                    break;
                case StmCommandToSensor.InitializeDataAcquisitionUserOptions:
                    ThreadPool.QueueUserWorkItem(state => toStm(new StmFromSensorEventArgs { CurrentState = StmSensorState.GoodTransaction }));
                    return;
                default:
                    return;
            }
            reported = answer;
            ThreadPool.QueueUserWorkItem(state => Report());
        }
    }
}
