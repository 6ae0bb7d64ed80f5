/*
 * Extension wrappers that let a result type report its dimension, entity, name and label type, and
 * let a label type report its result type. Each forwards to ResultTypeTraits or LabelTypeTraits,
 * which hold the mappings.
 */
using ZALVAREN.Conduits;
using ZALVAREN.Post;

namespace ZALVAREN.Extensions
{
    public static class ResultType
    {
        public static int Dim(this ZALVAREN.Post.ResultType rt)
        {
            return ZALVAREN.Post.ResultTypeTraits.Dim(rt);
        }
        public static ZALVAREN.Post.ResultEntity Entity(this ZALVAREN.Post.ResultType rt)
        {
            return ZALVAREN.Post.ResultTypeTraits.Entity(rt);
        }
        public static string Name(this ZALVAREN.Post.ResultType rt) 
        {
            return ZALVAREN.Post.ResultTypeTraits.Name(rt);
        }
        public static LabelType LabelType(this ZALVAREN.Post.ResultType rt)
        {
            return ZALVAREN.Conduits.LabelTypeTraits.Label(rt);
        }
    }
    public static class ConduitsLabelType
    {
        public static ZALVAREN.Post.ResultType ResultType(this ZALVAREN.Conduits.LabelType lt) 
        {
            return ZALVAREN.Conduits.LabelTypeTraits.Result(lt);
        }
    }
}
