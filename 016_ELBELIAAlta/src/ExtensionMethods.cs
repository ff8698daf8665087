/*
 * Helpers that read a member name from a lambda expression tree and wrap a list of traits in a
 * "Harvest" template.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.Map;
using DorneBex.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace ELBELIA.Alta
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Returns the outermost member's name, e.g. () =&gt; a.B.C gives "C"; a null expression or
        /// a body that is not a member access gives null. Only this overload is an extension
        /// method.
        /// </summary>
        public static string? GetPropertyName<T>(this Expression<Func<T>> exp)
        {
            var body = exp?.Body as MemberExpression;
            return body?.Member.Name;
        }

        public static string? GetPropertyName<TObject, TResult>(Expression<Func<TObject, TResult>> exp)
        {
            var body = exp?.Body as MemberExpression;
            return body?.Member.Name;
        }

        /// <summary>
        /// A value-type member returned as object is wrapped in a boxing conversion node, so for it
        /// this overload returns null.
        /// </summary>
        public static string? GetPropertyName<TObject>(Expression<Func<TObject, object>> exp)
        {
            var body = exp?.Body as MemberExpression;
            return body?.Member.Name;
        }

        //outputs a template that only includes the traits that are in the list
        public static Template ToTraitTemplate(this IList<Trait> traits)
        {
            Template outputTemplate = new Template("Harvest");

            foreach (Trait trait in traits)
            {
                outputTemplate.CustomTraits.Add(trait);
            }
            return outputTemplate;
        }
    }

}
