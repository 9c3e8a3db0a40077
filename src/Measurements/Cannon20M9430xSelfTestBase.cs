using System.ComponentModel;

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    /// <summary>
    /// Base class of the Cannon 2.0 algorithms; everything they use is on M9430xSelfTestBase.
    /// </summary>
    public abstract class Cannon20M9430xSelfTestBase : M9430xSelfTestBase
    {
        public Cannon20M9430xSelfTestBase()
        {
        }

        public Cannon20M9430xSelfTestBase(IContainer container)
            : base(container)
        {
        }
    }
}
