/*
 * Process-wide table that maps script function names to IFunction instances and runs them by name.
 * One instance is built by a static field initializer, and its constructor fills the table through
 * Init. Register can later add or replace entries, Contains answers lookups, and Execute passes
 * the argument array to the named function and returns its result unchanged.
 */
using System.Collections.Generic;


namespace Elnozo.Library.Script.Functions {
    /// <summary>
    /// Built-in functions, singletone
    /// </summary>
    internal class BuiltInFunctions : IFunctionExecutor, IRuntimePortal
    {

        /// <summary>
        /// Keys are each function's Name, compared case-sensitively by the default string comparer,
        /// so a script must write "BoughtCar" exactly.
        /// </summary>
        private Dictionary<string, IFunction> _functions;
        protected BuiltInFunctions()
        {
            _functions = new Dictionary<string, IFunction>();
            Init();
        }

        /// <summary>
        /// Created during type initialization, so every Init registration is in place before
        /// Current is first read.
        /// </summary>
        private static BuiltInFunctions _current = new BuiltInFunctions();
        public static IFunctionExecutor Current
        {
            get
            {
                return _current;
            }
        }

        /// <summary>
        /// Uses Dictionary.Add, so two built-ins sharing a Name would throw ArgumentException
        /// inside the static initializer. Later overrides go through Register instead.
        /// </summary>
        private void Init()
        {
            //regist all functions.

            IFunction fn = new IsTodayFunction();
            _functions.Add(fn.Name, fn);

            fn = new IsBeforeTodayFunction();
            _functions.Add(fn.Name, fn);

            fn = new IsAfterTodayFunction();
            _functions.Add(fn.Name, fn);
            
            fn = new IsNullOrEmptyFunction();
            _functions.Add(fn.Name, fn);

            fn = new DoesMatchRegexFunction();
            _functions.Add(fn.Name, fn);

            fn = new DoesContainWordFunction();
            _functions.Add(fn.Name, fn);

            fn = new HasMoney();
            _functions.Add(fn.Name, fn);

            fn = new HasRespect();
            _functions.Add(fn.Name, fn);

            fn = new HasStars();
            _functions.Add(fn.Name, fn);

            fn = new HasCrowns();
            _functions.Add(fn.Name, fn);

            fn = new HasEnergy();
            _functions.Add(fn.Name, fn);

            fn = new HasAddon();
            _functions.Add(fn.Name, fn);

            fn = new GenericLiveryOwned();
            _functions.Add(fn.Name, fn);

            fn = new GenericLiveryEquipped();
            _functions.Add(fn.Name, fn);

            fn = new GenericDecalOwned();
            _functions.Add(fn.Name, fn);

            fn = new GenericDecalEquipped();
            _functions.Add(fn.Name, fn);

            fn = new ChangeEpisode();
            _functions.Add(fn.Name, fn);

            fn = new SetSkill();
            _functions.Add(fn.Name, fn);

            fn = new SetDeltaSkill();
            _functions.Add(fn.Name, fn);

            fn = new SetSkills();
            _functions.Add(fn.Name, fn);

            fn = new SetStrength();
            _functions.Add(fn.Name, fn);

            fn = new SetStrengths();
            _functions.Add(fn.Name, fn);

            fn = new SetAggressivity();
            _functions.Add(fn.Name, fn);

            fn = new SetAggressivities();
            _functions.Add(fn.Name, fn);

            fn = new SetCar();
            _functions.Add(fn.Name, fn);


            fn = new SetSkillStart();
            _functions.Add(fn.Name, fn);



            fn = new SetAntiSurpass();
            _functions.Add(fn.Name, fn);

            fn = new SetBoostForReach();
            _functions.Add(fn.Name, fn);


            fn = new SetFirstRewardNegProposal();
            _functions.Add(fn.Name, fn);


            fn = new SetSecondRewardNegProposal();
            _functions.Add(fn.Name, fn);

            fn = new ChangeChannel();
            _functions.Add(fn.Name, fn);

            fn = new MissionDone();
            _functions.Add(fn.Name, fn);

            fn = new EpisodeDone();
            _functions.Add(fn.Name, fn);


            fn = new CurrentCar();
            _functions.Add(fn.Name, fn);

            fn = new BoughtCar();
            _functions.Add(fn.Name, fn);

            fn = new IF();
            _functions.Add(fn.Name, fn);

        
        }

        /// <summary>
        /// The last registration wins: a function whose Name matches an existing entry replaces it,
        /// even a built-in. A null argument is ignored silently.
        /// </summary>
        public void Register(IFunction fn)
        {
            if (fn != null)
            {
                if (_functions.ContainsKey(fn.Name))
                {
                    _functions[fn.Name] = fn;
                }
                else
                { 
                    _functions.Add(fn.Name, fn);
                }
            }
        }

		
		public bool Contains(string fnName)
		{
			return _functions.ContainsKey(fnName); 
		}

        /// <summary>
        /// An unknown name throws an ExpressionException built with the message-only constructor,
        /// so no node name appears. Exceptions raised by the function itself pass through
        /// unwrapped.
        /// </summary>
        public object Execute(string fnName, params object[] paras)
        {
            if (_functions.ContainsKey(fnName))
            {
                return _functions[fnName].Execute(paras);
            }
            else
            {
                throw new ExpressionException("no such function found in built in functions");
            }
        }

        /// <summary>
        /// Names this executor, not any function in its table.
        /// </summary>
        public string Name
        {
            get { return "BuiltInFunctions"; }
        }


    }
}
