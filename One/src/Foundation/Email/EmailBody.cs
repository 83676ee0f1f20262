/*
 * Email body text tagged by kind: TextBody and HtmlBody share the Text property, and a plain
 * string converts implicitly to a TextBody.
 */
namespace One.Foundation.Email {

    public abstract class Body {

        public string Text { get; set; }

        public Body(string text) {
            Text = text;
        }

        public override string ToString() => GetType().Name + ": " + Text;

        public static implicit operator Body(string text) => new TextBody(text);

    }

    public sealed class TextBody : Body {

        public TextBody(string text) : base(text) { }

    }

    public sealed class HtmlBody : Body {

        public HtmlBody(string text) : base(text) { }

    }

}
