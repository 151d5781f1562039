/*
 * Defines the short development test state, which keeps all behavior of the life-test state but
 * reports its own state identifier, cycle limit and maintenance procedure.
 */
using SolriDor.ProductPAN;
using static SolriDor.ProductPAN.PanoramicConfiguration;

namespace SolriDor.Panoramic.Stm
{
	public sealed class StmDevelopmentShortTestState : StmDevelopmentLifeTestState
	{
		/// <summary>
		/// Hides the base StateId with new; the manager uses this value as this state's key in its
		/// state table.
		/// </summary>
		public new static StmDriverState StateId
		{
			get
			{
				return StmDriverState.DevelopmentShortTest;
			}
		}

		public override int MaxCycleCount
		{
			get
			{
				return (int)StmDevelopmentTestStateProperties.MaxCycleCount;
			}
		}

		public override MaintenanceProcedure CurrentProcedure
		{
			get
			{
				return MaintenanceProcedure.DevelopmentShortTest;
			}
		}

		public StmDevelopmentShortTestState(StmStateManager stateManager)
			: base(stateManager)
		{
		}
	}
}
