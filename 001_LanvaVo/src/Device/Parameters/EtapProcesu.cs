/*
 * Process stages; values skip 2, so Etap_III is 3, not 2.
 */
namespace LanvaVo.Device.Parameters
{
    public enum EtapProcesu
    {
        Etap_I = 0,      // PodgrzewanieIWyrównywanieRoztopiona
        Etap_II = 1,    // ChlodzenieWyrownane
        Etap_III = 3,    // Spajanie
    }
}
