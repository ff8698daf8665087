/*
 * Plain data holder of fifteen independent float properties with no logic or validation. Each
 * value stays 0 until it is set.
 */
namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    public class RawDspData
    {
        public float Lc1 { get; set; }
        public float Lc2 { get; set; }
        public float Lc3 { get; set; }
        public float Lc4 { get; set; }
        public float AccX { get; set; }
        public float AccY { get; set; }
        public float AccZ { get; set; }
        public float CorX { get; set; }
        public float CorY { get; set; }
        public float CorZ { get; set; }
        public float Ax12D { get; set; }
        public float Ncpw { get; set; }
        public float Nctw { get; set; }
        public float Nupw { get; set; }
        public float Nutw { get; set; }
    }
}
