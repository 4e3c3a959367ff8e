namespace BaseLonPackets.Packets
{
    using System.Collections.Generic;

    /// <summary>
    /// Класс для работы с кодами сетевых запросов и ответов.
    /// </summary>
    public static class MessageCodeRange
    {
        /// <summary>
        /// Маска, связывающая код диагностического запроса с кодом ответа.
        /// </summary>
        private static int NetworkDiagnosticMessagesMask => 0x60;

        /// <summary>
        /// Маска, связывающая код запроса управления сетью с кодом ответа.
        /// </summary>
        private static int NetworkManagementMessagesMask => 0x40;

        /// <summary>
        /// Diagnostic request codes; the matching reply equals the request XOR 0x60, so code 81
        /// expects 49.
        /// </summary>
        private static ISet<int> NetworkDiagnosticMessages { get; } = new HashSet<int>
        {
            81,
            82,
            83,
            84
        };

        /// <summary>
        /// Management request codes; the matching reply equals the request XOR 0x40, so code 97
        /// expects 33.
        /// </summary>
        private static ISet<int> NetworkManagementMessages { get; } = new HashSet<int>
        {
            97,
            98,
            99,
            100,
            101,
            102,
            103,
            104,
            105,
            106,
            107,
            108,
            109,
            110,
            111,
            112,
            113,
            114,
            115,
            125
        };

        /// <summary>
        /// Соответствуют ли коды сетевого запроса и ответа на него.
        /// </summary>
        /// <param name="commandCode">Код сетевого запроса.</param>
        /// <param name="response">Код ответа.</param>
        /// <returns><c>true</c>, если коды сетевого запроса и ответа на него соответствуют.</returns>
        public static bool Includes(int commandCode, int response)
            => NetworkDiagnosticMessages.Contains(commandCode) && (response ^ commandCode) == NetworkDiagnosticMessagesMask
               || NetworkManagementMessages.Contains(commandCode) && (response ^ commandCode) == NetworkManagementMessagesMask;
    }
}
