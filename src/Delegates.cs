/*
 * Declares delegate types for callbacks that take no argument or one object.
 */
namespace Uninstall
{
    public delegate void VEmpty();

    public delegate void VObject(object Value);
}
