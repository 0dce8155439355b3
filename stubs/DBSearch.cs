// Stand-in for the outside library DBSearch: search conditions written as SQL with parameters.
using System.Collections.Generic;
using System.Linq;

namespace DBSearch
{
    public enum RelateEnum { And, Or }

    public enum CompareEnum { Equal, MoreEqu, LessThen }

    public class Condition
    {
        private string _field;
        private object _value;
        private CompareEnum _compare;

        protected Condition()
        {
        }

        public Condition(string strField, object value, CompareEnum compare)
        {
            _field = strField;
            _value = value;
            _compare = compare;
        }

        //adds its values to lsParam, named @p and their index there
        public virtual string GetSql(List<object> lsParam)
        {
            lsParam.Add(_value);
            string strOp = _compare == CompareEnum.MoreEqu ? ">=" : _compare == CompareEnum.LessThen ? "<" : "=";
            return _field + strOp + "@p" + (lsParam.Count - 1);
        }
    }

    public class CompsiteCondition : Condition
    {
        private RelateEnum _relate;
        private List<Condition> _lsSub = new List<Condition>();

        public CompsiteCondition(RelateEnum relate)
        {
            _relate = relate;
        }

        public void AddSubCondition(Condition con)
        {
            _lsSub.Add(con);
        }

        public override string GetSql(List<object> lsParam)
        {
            return "(" + string.Join(_relate == RelateEnum.And ? " and " : " or ", _lsSub.Select(c => c.GetSql(lsParam))) + ")";
        }
    }
}
