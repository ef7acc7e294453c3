namespace LanvaVo.Device
{
    /// <summary>
    /// Three sensors follow the same pattern: a measured value, a correction, an increment and a
    /// queue. The measured values and increments are nullable, so a sensor with no reading stays
    /// null rather than 0. The corrected temperature is the measured value plus the correction. For
    /// example, a measured 20.0 with a correction of 1.5 gives 21.5. A null measurement leaves
    /// nothing to correct, so consumers must check for null before adding. OutsideRange holds the
    /// allowed outside temperature as signed shorts, so values below zero are representable. It is
    /// expected to satisfy min ≤ max.
    /// </summary>
    public interface ITemperatures
    {
        /// <summary>
        /// Pobiera i ustawia zmierzoną temperaturę wewnątrz zgrzewarki.
        /// </summary>
        double? Inside { get; set; }
        /// <summary>
        /// Pobiera i ustawia temperaturę wewnętrzną skorygowaną.
        /// </summary>
        double InsideCorrection { get; set; }
        /// <summary>
        /// Pobiera i ustawia wartość korekty temperatury co w sumie daje:
        /// Temperature = Measured + Correction
        /// Taki zabieg pomaga przy określonych otoczeniach klimatycznych 
        /// (temperatura wewnątrz samochodu lub temperatura wewnątrz lub 
        /// na zewnątrz przy założonym parasolu ochronnym).
        /// </summary>
        double? InsideCorrectionIncrement { get; set; }
        /// <summary>
        /// Pobiera i ustawia wartość kolejki temperatury (strefy).
        /// </summary>
        int InsideCorrectionQueue { get; set; }
        /// <summary>
        /// Pobiera i ustawia zmierzoną temperaturę zewnętrzną.
        /// </summary>
        double? Outside { get; set; }
        /// <summary>
        /// Pobiera i ustawia temperaturę zewnętrzną skorygowaną.
        /// </summary>
        double OutsideCorrection { get; set; }
        /// <summary>
        /// Pobiera i ustawia wartość korekty temperatury, co w sumie daje:
        /// Temperature = Measured + Correction.
        /// Taki zabieg pomaga przy określonych otoczeniach 
        /// klimatycznych (temperatura wewnątrz samochodu lub 
        /// temperatura wewnątrz lub na zewnątrz przy założonym parasolu ochronnym).
        /// </summary>
        double? OutsideCorrectionIncrement { get; set; }
        /// <summary>
        /// Pobiera i ustawia wartość kolejki temperatury (strefy).
        /// </summary>
        int OutsideCorrectionQueue { get; set; }
        /// <summary>
        /// Pobiera i ustawia zakres dopuszczalnej temperatury zewnętrznej.
        /// </summary>
        MinMax<short> OutsideRange { get; set; }
        /// <summary>
        /// Pobiera i ustawia zmierzoną temperaturę wewnątrz transformatora.
        /// </summary>
        double? Transformer { get; set; }
        /// <summary>
        /// Pobiera i ustawia wartość, o którą ma zostać skorygowana temperatura transformatora.
        /// </summary>
        double TransformerCorrection { get; set; }
        /// <summary>
        /// Pobiera i ustawia wartość korekty temperatury, co w sumie daje: Temperature = Measured + Correction.
        /// Taki zabieg pomaga przy określonych otoczeniach klimatycznych 
        /// (temperatura wewnątrz samochodu lub temperatura wewnątrz lub 
        /// na zewnątrz przy założonym parasolu ochronnym).
        /// </summary>
        double? TransformerCorrectionIncrement { get; set; }
        /// <summary>
        /// Pobiera i ustawia wartość kolejki temperatury (strefy).
        /// </summary>
        int TransformerCorrectionQueue { get; set; }
    }
}
