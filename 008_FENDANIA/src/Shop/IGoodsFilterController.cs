using FENDANIA.Portal;
using System;
using System.Collections.Generic;
using System.Web.UI;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Interfejs kontrolera filtera artikala.
    /// </summary>
    public interface IGoodsFilterController : IFilterController, IDisposable
    {
        /// <summary>
        /// Funkcija postavlja vrstu objekta na osnovu datog ICU-a.
        /// </summary>
        /// <param name="icu"></param>
        void SetCurrentGoodsGroup(string icu);

        /// <summary>
        /// Parameter controls grouped in two levels, each tuple carrying two strings ahead of its
        /// contents, with a Web Forms Control at the inner level.
        /// </summary>
        List<Tuple<string, string, List<Tuple<string, string, Control>>>> GetParamControls();

        /// <summary>
        /// Svojstvo ispituje da li je postavljen filter po vrsti objekta.
        /// </summary>
        bool HasGroupFilter { get; }

        /// <summary>
        /// Funkcija dohvata ICU vrste objekta.
        /// </summary>
        string GetGroupFilterICU();

    }


}
