/*
 * Event argument types raised by ITransferManager. Each derives from TargetEventArgs, which
 * carries the target name and a type string. Subclasses add a deployment message, an estimated
 * duration, a progress count or error details. All values are fixed at construction and exposed
 * read-only. The shorter constructors chain to the full one and fill any missing string with
 * empty, so no shown constructor leaves a string null.
 */
using System;
using System.Collections.Generic;

namespace TransferManagerInterface {
    public class TargetEventArgs : EventArgs {
        private string _targetName;
        private string _type;
        public string TargetName {
            get { return _targetName; }
        }

        public string Type {
            get { return _type; }
        }

        public TargetEventArgs(string name, string type) {
            _targetName = name;
            _type = type;
        }

        /// <summary>
        /// With only a name, Type is empty.
        /// </summary>
        public TargetEventArgs(string name) : this(name, "") {

        }
    }

    public class DeploymentEndedEventArgs : TargetEventArgs {
        private string _message;

        public string Message {
            get { return _message; }
        }

        public DeploymentEndedEventArgs(string name, string message, string type) : base(name, type) {
            _message = message;
        }

        /// <summary>
        /// The single string here is the message, not the target name, so TargetName and Type stay
        /// empty.
        /// </summary>
        public DeploymentEndedEventArgs(string message) : this("", message, "") {

        }

        public DeploymentEndedEventArgs() : this("", "", "") {

        }
    }

    public class DeploymentStartedEventArgs : TargetEventArgs {
        private int _deploymentEstimatedDurationInSeconds;
        public int DeploymentEstimatedDurationInSeconds {
            get { return _deploymentEstimatedDurationInSeconds; }
        }

        public DeploymentStartedEventArgs(string name, int deploymentEstimatedDurationInSeconds, string type) : base(name, type) {
            _deploymentEstimatedDurationInSeconds = deploymentEstimatedDurationInSeconds;
        }

        /// <summary>
        /// Only the duration is given, so the event names no target.
        /// </summary>
        public DeploymentStartedEventArgs(int deploymentEstimatedDurationInSeconds) : this("", deploymentEstimatedDurationInSeconds, "") {

        }

        public DeploymentStartedEventArgs(string name, int deploymentEstimatedDurationInSeconds) : this(name, deploymentEstimatedDurationInSeconds, "") {

        }

        /// <summary>
        /// With no arguments the estimate is 60 seconds.
        /// </summary>
        public DeploymentStartedEventArgs() : this("", 60, "") {

        }
    }

    public class DownloadProgressEventArgs : TargetEventArgs {
        private int _progress;
        public int Progress {
            get { return _progress; }
        }

        /// <summary>
        /// Progress starts at 0 in every constructor that omits it.
        /// </summary>
        public DownloadProgressEventArgs() : this("", 0, "") {

        }

        /// <summary>
        /// Unlike the single-string constructors of the message and error classes, this one takes
        /// the target name.
        /// </summary>
        public DownloadProgressEventArgs(string name) : this(name, 0, "") {

        }

        public DownloadProgressEventArgs(string name, int progress, string type) : base(name, type) {
            _progress = progress;
        }

        public DownloadProgressEventArgs(int progress) : this("", progress, "") {

        }
    }

    public class SocketErrorEventArgs : TargetEventArgs {
        private string _error;
        public string Error {
            get { return _error; }
        }

        /// <summary>
        /// Chains to the name-only base constructor, so Type is always empty for socket errors.
        /// </summary>
        public SocketErrorEventArgs(string name, string error) : base(name) {
            _error = error;
        }

        /// <summary>
        /// The string is the error text, and the target name is left empty.
        /// </summary>
        public SocketErrorEventArgs(string error) : this("", error) {

        }

        public SocketErrorEventArgs() : this("", "") {

        }
    }

    public class TransferErrorEventArgs : TargetEventArgs {
        private string _error;

        /// <summary>
        /// Stored by reference, so later changes by the caller show through ErrorArgs. It is null
        /// when built with the three-argument or parameterless constructor.
        /// </summary>
        private Dictionary<string, string> _errorArgs;

        private string _description;

        public string Error {
            get { return _error; }
        }

        public Dictionary<string, string> ErrorArgs {
            get { return _errorArgs; }
        }

        public string Description {
            get { return _description; }
        }

        public TransferErrorEventArgs(string name, string error, Dictionary<string, string> errorArgs, string type, string description) : base(name, type) {
            _error = error;
            _errorArgs = errorArgs;
            _description = description;
        }

        /// <summary>
        /// Gives no error arguments, so ErrorArgs is null and Description is empty.
        /// </summary>
        public TransferErrorEventArgs(string name, string error, string type) : this(name, error, null, type, string.Empty) {

        }

        /// <summary>
        /// Used when the error is not tied to a target, so TargetName and Type are empty.
        /// </summary>
        public TransferErrorEventArgs(string error, Dictionary<string, string> errorArgs, string description) : this(string.Empty, error, errorArgs, string.Empty, description) {

        }

        public TransferErrorEventArgs() : this(string.Empty, string.Empty, null, string.Empty, string.Empty) {

        }
    }
}
