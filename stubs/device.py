# Stand-in for the Modbus RTU slave device on the far end of the serial line: pymodbus serves
# slave id 1 with 200 holding registers (address N is register N) on the port given as argument.
import sys
from pymodbus.datastore import ModbusSequentialDataBlock, ModbusServerContext, ModbusSlaveContext
from pymodbus.server import StartSerialServer
from pymodbus.transaction import ModbusRtuFramer

slave = ModbusSlaveContext(hr=ModbusSequentialDataBlock(0, [0] * 200), zero_mode=True)
StartSerialServer(context=ModbusServerContext(slaves={1: slave}, single=False),
                  framer=ModbusRtuFramer, port=sys.argv[1], baudrate=9600)
