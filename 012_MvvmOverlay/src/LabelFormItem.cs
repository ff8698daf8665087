/*
 * Read-only text entry for forms. The key is a new GUID for each instance and the text is the
 * value; validation always passes, so labels never block a form.
 */
using System;

namespace Mvvm.Overlay
{
    public class LabelFormItem : FormItem<string>
    {
        private bool _isBold;

        public LabelFormItem(string text) : base(Guid.NewGuid().ToString())
        {
            Value = text;
        }

        public bool IsBold
        {
            get { return _isBold; }
            set { _isBold = value; RaisePropertyChanged(()=>IsBold); }
        }
        protected override bool ValidateValue()
        {
            return true;
        }
    }
}
