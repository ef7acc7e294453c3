namespace LanvaVo.Device.Parameters
{
    /// <summary>
    /// Status zgrzewu - w skrócie informuje o rodzaju zakończenia, w tym przypadku rodzaj
    /// zakończenia, a nie jego poprawność czy powód przerwania.
    /// <see cref="StatusPomocniczy"/>
    /// </summary>
    public enum StatusGlowny : byte
    {
        /// <summary>
        /// Values 1–5 name the stage that was interrupted, and values 6–8 mean a time limit was
        /// exceeded. Only 0 means the weld completed. These statuses record how a weld ended. Use
        /// StatusPomocniczy for the cause.
        /// </summary>
        OK = 0,

        /// <summary>
        /// Przerwany w I etapie
        /// </summary>
        PrzerwanoEtap_T1 = 1,

        /// <summary>
        /// Przerwany w II etapie
        /// </summary>
        PrzerwanoEtap_T2 = 2,

        /// <summary>
        /// Przerwany w III etapie
        /// </summary>
        PrzerwanoEtap_T3 = 3,

        /// <summary>
        /// Przerwany na początku IV etapu
        /// </summary>
        PrzerwanoEtap_T4 = 4,

        /// <summary>
        /// Przerwany na počątku V etapu
        /// </summary>
        PrzerwanoEtap_T5 = 5,
		
		/// <summary>
        /// Przekroczenie czasu T2 lub T2b (przerwanie Etapu II)
        /// </summary>
        PrzekroczenieCzasuT2 = 6,
		
		/// <summary>
        /// Przekroczenie czasu T3 lub T3b (przerwanie Etapu III)
        /// </summary>
        PrzekroczenieCzasuT3 = 7,
		
		/// <summary>
        /// Przekroczenie czasu T4 (przerwanie w IV Etapie)
        /// </summary>
        PrzekroczenieCzasuT4 = 8

    }
}
