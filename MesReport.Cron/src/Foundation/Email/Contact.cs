namespace One.Foundation.Email {

    /// <summary>
    /// An e-mail address with the name shown beside it.
    /// </summary>
    public sealed class Contact {

        public string Address { get; set; }

        public string Name { get; set; }

        public Contact(string address, string name = null) {
            Address = address;
            Name = name;
        }

        public override string ToString() => string.IsNullOrEmpty(Name) ? Address : Name + " <" + Address + ">";

    }

}
