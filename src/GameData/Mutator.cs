/*
 * Describes one mutator: its kind, its chance of appearing and an active flag that starts false
 * and callers can toggle; Name is looked up from the kind on each read.
 */
namespace InsaneGame4.GameData
{
    public class Mutator
    {
        MutatorType type;
        public MutatorType Type { get { return type; } }
        bool isActive;
        public bool IsActive {
            get { return isActive; }
            set { isActive = value; }
        }
        double probabilityOfAppearing;
        public double ProbabilityOfAppearing { get { return probabilityOfAppearing; } }

        public string Name { get { return Mutators.getName(type); } }

        public Mutator(MutatorType type, double probability)
        {
            this.type = type;
            this.probabilityOfAppearing = probability;
            this.isActive = false;
        }
    }
}
