/*
 * Two interface languages; Portuguese is value zero and thus the default.
 */
namespace Evolution.Localization;

public enum AppLanguage
{
    Portuguese,
    English
}
