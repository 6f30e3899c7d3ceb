/*
 * Defines three password kinds: a plain password, a PIN code or a pattern.
 */
namespace EldaTo.Toolbox
{
    public enum PasswordTypes { Password, PinCode, Pattern}
}
