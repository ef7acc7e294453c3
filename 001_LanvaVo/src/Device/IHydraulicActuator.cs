using System;
using System.Collections.Generic;

namespace LanvaVo.Device
{
    /// <summary>
    /// Siłownik hydrauliczny, służy wyłącznie do
    /// wyrównywania rur przed spawaniem.
    /// </summary>
    public interface IHydraulicActuator
    {
        /// <summary>
        /// Pobiera i ustawia wybrany przetwornik ciśnienia.
        /// </summary>
        int PressureTransducer { get; set; }
        /// <summary>
        /// Pobiera i ustawia listę dostepnych przetworników.
        /// </summary>
        IDictionary<int, string> PressureTransducerList { get; set; }
        /// <summary>
        /// Pobiera i ustawia wartość współczynnika Ak, 
        /// związany z powierzchnią siłownika, 
        /// używany do obliczania siły nacisku 
        /// dla pokazywanej wartości ciśnienia.
        /// </summary>
        double AkFactor { get; set; }
        /// <summary>
        /// Pobiera i ustawia listę możliwych współczynników Ak.
        /// </summary>
        IDictionary<double, string> AkFactorList { get; set; }
        /// <summary>
        /// Pobiera zmierzoną wartość ciśnienia oleju siłownika hydraulicznego.
        /// </summary>
        double Pressure { get; set; }
        /// <summary>
        /// Pobiera i ustawia wartość, o którą ma zostać skorygowana 
        /// zmierzona wartość ciśnienia oleju siłownika hydraulicznego.
        /// </summary>
        double PressureCorrection { get; set; }
        /// <summary>
        /// Pobiera i ustawia wartość kolejki ciśnienia (odpowiednik stref).
        /// </summary>
        int PressureCorrectionQueue { get; set; }
        /// <summary>
        /// Pobiera obliczoną siłę nacisku na podstawie zmierzonej wartości 
        /// ciśnienia (Pressure) oraz współczynnika Ak (AkFactor),
        /// teoretycznie powinny zgadzać się z wartością z ForceMeasured.
        /// </summary>
        double ForceCalculated { get; }
        /// <summary>
        /// Pochodzi z bezpośredniego pomiaru, taki więc 
        /// parametr wpisywany jest tylko przez miernik, 
        /// który dokonuje rzeczywistego pomiaru siły nacisku 
        /// i przez odpowiednią komendę ustawia ją w urządzeniu.
        /// Wyraża się w kN lub dekaNitonach.
        /// </summary>
        double ForceMeasured { get; set; }
        /// <summary>
        /// Pobiera informację o sprawności, uzależniony 
        /// od wartości sił ForceCalculated i ForceMeasured 
        /// parametr, który wyraża się w procentach.
        /// </summary>
        int Efficiency { get; }
        /// <summary>
        /// Pobiera i ustawia stan siłownika, ustawienie 
        /// parametru na 1 powoduje wysunięcie siłownika 
        /// do momentu osiągnięcia określonego ciśnienia 
        /// i dalsze aktywne utrzymywanie ciśnienia. 
        /// Świecenie na niebiesko. 
        /// Ustawienie parametru na 3 powoduje 
        /// wsuwanie siłownika do momentu osiągnięcia 
        /// zerowej wartości ciśnienia. 
        /// Zignorowane zostaje utrzymywanie ciśnienia 
        /// i stan wybierany jest świecenie na czerwono.
        /// </summary>
        bool Sliding { get; set; }
        /// <summary>
        /// Pobiera i ustawia wartość czasu wysuwu siłownika, 
        /// na podstawie pomiaru kąta obrotu suwaka zaworu proporcjonalnego
        /// i kąta obrotu śruby dociskającej do tłoka zaworu proporcjonalnego.
        /// </summary>
        int TestSlideForthTime { get; set; }
        /// <summary>
        /// Pobiera i ustawia wartość czasu cofania siłownika, 
        /// na podstawie pomiaru kąta obrotu suwaka zaworu proporcjonalnego
        /// i kąta obrotu śruby dociskającej do tłoka zaworu proporcjonalnego.
        /// </summary>
        int TestSlideBackTime { get; set; }
        /// <summary>
        /// Pobiera i ustawia wartość cykli wysuwu i cofnięcia siłownika, 
        /// na podstawie pomiaru kąta obrotu suwaka zaworu proporcjonalnego
        /// i kąta obrotu śruby dociskającej do tłoka zaworu proporcjonalnego.
        /// </summary>
        int TestSlideCount { get; set; }
        /// <summary>
        /// Pobiera czas testu wysuwania i cofania siłownika.
        /// </summary>
        TimeSpan TestTime { get; }
        /// <summary>
        /// Pobiera wartość czy test może być wykonany.
        /// </summary>
        bool TestCanStart { get; }
    }
}
