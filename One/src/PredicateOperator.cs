/*
 * Operators for joining predicates: AND (0) or OR (1).
 */
namespace One {
    public enum PredicateOperator {

        AND = 0,

        OR = 1,

    }
 
}
