namespace u {
    public class ServerResponse<T>
    {
        /// <summary>
        /// Compared with 200, 404 and 500 and up by the request code in place of the HTTP code.
        /// </summary>
        public int status;      // will match HTTP status, so no errors should send HTTP 200, unless they are detectible general status errors like 500
        public T data;          // response data
        public ErrorMap errors; // in case of intentional error response, this will be set so that the developers don't need to track it down in the editor
    }

    public class ErrorResponse
    {
        public int status;
        public string template;
        public ErrorMap errors;
    }
}
