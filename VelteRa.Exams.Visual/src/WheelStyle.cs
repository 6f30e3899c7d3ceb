/*
 * Lists four wheel styles: Car, Truck, Bike and Bus.
 */
using EldaTo.Toolbox;
using System.Windows;

namespace VelteRa.Exams.Visual
{
    public enum WheelStyle
    {
        Car,
        Truck,
        Bike,
        Bus
    }
}
