/*
 * Translates between display label types and post-processing result types, one to one for voltage,
 * incoming charge, outgoing charge, domain voltage and electric field. Any other value maps to the
 * UNKNOWN member of the target enum, so a round trip returns the starting value only for those
 * five.
 */
namespace ZALVAREN.Conduits
{
    public static class LabelTypeTraits
    {
        public static Post.ResultType Result(LabelType lt) {

            switch (lt)
            {
                case LabelType.VOLTAGE:        return ZALVAREN.Post.ResultType.   VOLTAGE;
                case LabelType.CHARGEIN:       return ZALVAREN.Post.ResultType.  CHARGEIN;
                case LabelType.CHARGEOUT:      return ZALVAREN.Post.ResultType. CHARGEOUT;
                case LabelType.DOMAINVOLTAGE:  return ZALVAREN.Post.ResultType. DOMAINVOLTAGE;
                case LabelType.ELECTRICFIELD:  return ZALVAREN.Post.ResultType. ELECTRICFIELD;
                default:
                    break;
            }
            return ZALVAREN.Post.ResultType.UNKNOWN;
        }

        public static LabelType Label(Post.ResultType rt) {

            switch (rt)
            {
                case ZALVAREN.Post.ResultType.   VOLTAGE: return LabelType.   VOLTAGE;
                case ZALVAREN.Post.ResultType.  CHARGEIN: return LabelType.  CHARGEIN;
                case ZALVAREN.Post.ResultType. CHARGEOUT: return LabelType. CHARGEOUT;
                case ZALVAREN.Post.ResultType. DOMAINVOLTAGE: return LabelType. DOMAINVOLTAGE;
                case ZALVAREN.Post.ResultType. ELECTRICFIELD: return LabelType. ELECTRICFIELD;
                default:
                    break;
            }
            return LabelType.UNKNOWN;
        }
    }
}
