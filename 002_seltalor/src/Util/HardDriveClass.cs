/*
 * Plain record of a hard drive's model, caption, serial number and interface type.
 */
namespace seltalor.Util
{
    class HardDriveClass
    {
        public string Model { get; set; }
        public string Caption { get; set; }
        public string PhysicalSN { get; set; }
        public string InterfaceType { get; set; }
    }
}
