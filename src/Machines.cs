/*
 * Lists the selectable machines in a fixed order, ending with a Menu member, so each takes the
 * default sequential integer value starting at zero.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;

using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace LifeOfPixel
{
    public enum Machines
    {
        ZX81,
        A2600,
        ZXSpec,
        BBC,
        CPC,
        C64,
        GBoy,
        NES,
        MasterSystem,
        Menu
    }
}
