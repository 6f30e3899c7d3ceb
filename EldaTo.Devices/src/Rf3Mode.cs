/*
 * Internal Rf3 operating mode, normal or program. Unknown is 0.
 */
namespace EldaTo.Devices
{
    enum Rf3Mode
    {
		Unknown,

		Normal = 100,
		Program = 200
    }
}
