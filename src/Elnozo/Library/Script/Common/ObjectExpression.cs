/*
 * Base value holder for literal expressions: it keeps one object, evaluates to itself and exposes
 * that object as its direct value; the Boolean, Integer, Decimal and String expressions derive
 * from it.
 */
namespace Elnozo.Library.Script.Common
{
    using System;

    public class ObjectExpression : Expression
    {
        protected object _value;

        public ObjectExpression()
        {
        }

        public ObjectExpression(object value)
        {
            this._value = value;
        }

        public static ObjectExpression Create(object value)
        {
            if (value == null)
            {
                // NullObject builds a new empty holder on each call rather than sharing one.
                return NullObject;
            }
            if (value is bool)
            {
                return new BooleanExpression((bool)value);
            }
            // Non-bool values, numbers included, get a plain ObjectExpression, not an
            // IntegerExpression or DecimalExpression.
            return new ObjectExpression(value);
        }

        public override Expression Evaluate(ScriptContext context)
        {
            // Returns the same instance, so a value later changed through Value is seen by
            // everything holding it.
            return this;
        }

        public override bool HasDirectValueObject
        {
            get
            {
                return true;
            }
        }

        public override object DirectValueObject
        {
            get
            {
                return this._value;
            }
        }

        public override string Name
        {
            get
            {
                return "Object";
            }
        }

        public static ObjectExpression NullObject
        {
            get
            {
                return new ObjectExpression();
            }
        }

        public object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value;
            }
        }
    }
}
