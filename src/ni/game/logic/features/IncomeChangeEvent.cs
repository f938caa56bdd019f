/*
 * Event that carries a resource name and the new summed income for that resource;
 * ProductionFeature fires it whenever a building adds or removes its income.
 */
using ni.events;
using ni.utils.str;

namespace ni.game.logic.features
{
    public class IncomeChangeEvent : AbstractEvent
    {
        private Str myResName;
        private int myTotalIncome;
        
        public IncomeChangeEvent(Str resName, int totalIncome)
        {
            this.myResName = resName;
            this.myTotalIncome = totalIncome;
        }

        public Str ResName => myResName;
        
        public int TotalIncome => myTotalIncome;
    }
}
