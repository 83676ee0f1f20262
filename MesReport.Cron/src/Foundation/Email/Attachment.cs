namespace One.Foundation.Email {

    /// <summary>
    /// A file sent with an e-mail.
    /// </summary>
    public sealed class Attachment {

        public string Name { get; set; }

        public byte[] Data { get; set; }

        public Attachment(string name, byte[] data) {
            Name = name;
            Data = data;
        }

    }

}
