// Stand-in for the burner's sketch on the update server: the program reads only its version line below.
const byte FirmwareVersionBytes[] = {
    2, 3
};
