// Stand-in for the EQMOD simulator driver (a Windows COM server): the EQMOD stand-in's mount under
// the simulator's name.
namespace EQMOD_SIM
{
    public class Telescope : EQMOD.Telescope, _Telescope
    {
        public override string Description { get { return "EQMOD_SIM ASCOM Telescope Simulator (stand-in)"; } }
        public override string DriverInfo { get { return "EQMOD_SIM ASCOM Simulator stand-in"; } }
    }
}
