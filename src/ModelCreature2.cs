/*
 * Declares a ModelCreature subclass that adds nothing to its base.
 */
using VelroRa;

namespace VelroRa
{
	public class ModelCreature2 : ModelCreature
	{
		public ModelCreature2()
		{
		}
	}
}
